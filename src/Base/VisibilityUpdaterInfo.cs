/*
 * Configuration data for VisibilityUpdater: InstantiationType names that class, so this info
 * yields a VisibilityUpdater whose checks read InverseFogOfWar and StayRevealed.
 */
using System;

namespace Base
{
  [Serializable]
  [Documentation(@"Adds a visibility updater that regular checks if an object is under the fog of war.",
    DocumentationAttribute.EInfoType.Actor)]
  public class VisibilityUpdaterInfo : ComponentInfo
  {
    [Documentation(@"Visible only when inside fog of war. (e.g. camp marker)", DocumentationAttribute.EInfoType.Unspecified)]
    public bool InverseFogOfWar;
    [Documentation(@"Stay revealed.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool StayRevealed;

    public override Type InstantiationType => typeof(VisibilityUpdater);
  }
}
