/*
 * A depot storage station that needs no road connection and does not allow foot transport between
 * stations of its own type.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
public class ZeppelinStationCC : DepotStorageCC, INeedsNoRoadConnection
{
	public override Type BaseType()
	{
		return typeof(ZeppelinStationCC);
	}

	public override bool TransportByFootInbetweenSimilarTypes()
	{
		return false;
	}
}
