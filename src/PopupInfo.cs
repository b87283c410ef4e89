using System;

[Serializable, Documentation("A popup is something that randomly appears in a time interval like the fish or the worms.", DocumentationAttribute.EInfoType.Scenery)]
public class PopupInfo : ComponentInfo {
  public override Type InstantiationType => typeof(PopupCC);

  /// <summary>
  /// The real wait is 0.5 to 1.5 times this value; 10 gives 5 to 15 seconds.
  /// </summary>
  [Documentation("Approximate time interval in seconds inbetween popups.", DocumentationAttribute.EInfoType.Unspecified)]
  public float Interval;
}
