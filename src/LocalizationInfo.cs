/*
 * Data block pairing a language with newline-separated string assignments. One file can hold
 * several such blocks, one per language.
 */
using System;

[Serializable]
[Documentation("Specifies how a thing is called in the game.", DocumentationAttribute.EInfoType.General)]
public class LocalizationInfo : ComponentInfo
{
    [Documentation("Language for which this block is. (You can have multiple LocalizationInfos in the same file).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Language;
    [Documentation("Newline-separated list of string assignments, e.g. ObjectType.Slime = Slime", DocumentationAttribute.EInfoType.Unspecified)]
    public string Content;
}
