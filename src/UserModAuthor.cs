/*
 * Serializable author entry in a mod's description, with no behaviour of its own. Only AuthorName
 * is marked CheckInjection; every other field is optional, marked CanBeNull, and stays null unless
 * set.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Information about the author of the mod. You can have multiple of these in a file. (optional)", DocumentationAttribute.EInfoType.ModDescription)]
public class UserModAuthor : ComponentInfo
{
    [CheckInjection]
    [Documentation("Name/nickname of the author.", DocumentationAttribute.EInfoType.Unspecified)]
    public string AuthorName;
    [Documentation(@"Your ID on discord (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    [CanBeNull]
    public string DiscordID;
    [CanBeNull]
    [Documentation("Your ID on Steam (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string SteamID;
    [CanBeNull]
    [Documentation("Email of the author (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Email;
    [CanBeNull]
    [Documentation("Creator, Co-Creator etc. (optional).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Role;
}
