/*
 * Building info whose instances are created as ZeppelinStationCC.
 */
using System;

[DocumentationAttribute("A station inbetween zeppelins can travel. ", DocumentationAttribute.EInfoType.Building)]
public class ZeppelinStationInfo : DepotInfo
{
	public override Type InstantiationType => typeof(ZeppelinStationCC);
}
