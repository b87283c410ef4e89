/*
 * Data component that names one music file from a mod and says when the track may play. It holds
 * values only; reading and playing them happens in the code that consumes this component.
 */
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Zenject;

[DocumentationAttribute("Custom music for the game. Make sure that you have the rights/license to share the music file and credit the artist(s).", DocumentationAttribute.EInfoType.Data)]
public class CustomMusicInfo : ComponentInfo {
    [DocumentationAttribute("Name of the music file to load. Path is relative to the mod's base directory. The file must be in OGG format. Keep in mind that filenames are case-sensitive on Linux and Mac.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Filename;
    
    [DocumentationAttribute("Play this while in combat.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool PlayInCombat = false;
    
    [DocumentationAttribute("Play this at daytime (6:00-18:00).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool PlayAtDaytime = true;
    
    [DocumentationAttribute("Play this at nighttime (18:00-6:00).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool PlayAtNighttime = true;
    
    [DocumentationAttribute("Remove the built-in music from the playlist.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool RemoveVanillaMusic = false;
}
