using System;
using UnityEngine;
[Serializable, Documentation("Spawns small particle clouds on every animation step.", DocumentationAttribute.EInfoType.Actor)]
public class StepCloudInfo : ComponentInfo {
  public override Type InstantiationType => typeof(StepCloudCC);

  [Documentation("Relative position of cloud on frame 0. Leave at null for no cloud.", DocumentationAttribute.EInfoType.Unspecified)]
  public Vector3? PositionFrame0;

  [Documentation("Relative position of cloud on frame 1. Leave at null for no cloud.", DocumentationAttribute.EInfoType.Unspecified)]
  public Vector3? PositionFrame1;

  [Documentation("Relative position of cloud on frame 2. Leave at null for no cloud.", DocumentationAttribute.EInfoType.Unspecified)]
  public Vector3? PositionFrame2;

  [Documentation("Relative position of cloud on frame 3. Leave at null for no cloud.", DocumentationAttribute.EInfoType.Unspecified)]
  public Vector3? PositionFrame3;

  [Documentation("Only create clouds when running.", DocumentationAttribute.EInfoType.Unspecified)]
  public bool OnlyWhenRunning = true;
}
