/*
 * Process-wide lookups from each game object to its metadata and from object name to object; Clear
 * empties both together.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public static class MetaRepository
{
	[NotNull]
	public readonly static Dictionary<GameObject, MetaInfo> Dict = new Dictionary<GameObject, MetaInfo>();
	[NotNull]
	public readonly static Dictionary<string, GameObject> GoDict = new Dictionary<string, GameObject>();

	public static void Clear()
	{
		Dict.Clear();
		GoDict.Clear();
	}
}
