/*
 * Data type whose objects are run by a BackerRaftCC controller.
 */
using System;

[Serializable]
[Documentation("A raft carrying things from other backers. (only used internally)", DocumentationAttribute.EInfoType.Vehicle)]
public class BackerRaftInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(BackerRaftCC);
}
