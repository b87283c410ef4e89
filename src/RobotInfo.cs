using System;

[Serializable, Documentation("Information for robots (still needs ActorInfo).", DocumentationAttribute.EInfoType.Actor)]
public class RobotInfo : ComponentInfo {
  public override Type InstantiationType => typeof(RobotCC);
}
