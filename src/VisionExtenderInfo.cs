/*
 * Serialized vision settings, defaulting to 10 tiles; objects built from it get a VisionExtenderCC
 * that reveals that range.
 */
using System;

[Serializable]
[Documentation("Extends vision around when built.", DocumentationAttribute.EInfoType.Building)]
public class VisionExtenderInfo : ComponentInfo {
    [Documentation(@"How many tiles far can the thing see.", DocumentationAttribute.EInfoType.Unspecified)]
    public int VisionRange = 10;

    public override Type InstantiationType => typeof (VisionExtenderCC);
}
