using System;

[Serializable]
[Documentation("A diorama description (do not edit this directly, use the diorama generator tool instead.)", DocumentationAttribute.EInfoType.Data)]
public class DioramaContentInfo : ComponentInfo
{
    [Documentation("A diorama description (do not edit this directly, use the diorama generator tool instead.)", DocumentationAttribute.EInfoType.Unspecified)]
    public string Content;
}
