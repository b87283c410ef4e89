/*
 * Map data for one objective; ObjectiveFactory turns Type into the class Objectives.Obj plus Type,
 * and GroupID ties it to the ObjectiveGroupInfo with the same ID.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("An objective to be used for an objective group.", DocumentationAttribute.EInfoType.MapModifier)]
public class ObjectiveInfo : ComponentInfo
{
	[NotNull, CheckInjection]
	[Documentation("Type of this objective. ", DocumentationAttribute.EInfoType.Unspecified)]
	public string Type;
	[NotNull, CheckInjection]
	[Documentation("ID of the group it belongs to.", DocumentationAttribute.EInfoType.Unspecified)]
	public string GroupID;
	/// <summary>
	/// The remaining fields are generic slots; which of them an objective reads, and how it reads
	/// Target, depends on its Type.
	/// </summary>
	[Documentation("Depending on objective: object type", DocumentationAttribute.EInfoType.Unspecified)]
	public string ObjectType;
	[Documentation("Depending on objective: task group", DocumentationAttribute.EInfoType.Unspecified)]
	public string TaskGroup;
	[Documentation("Depending on objective: object ID", DocumentationAttribute.EInfoType.Unspecified)]
	public string ObjectID;
	[Documentation("Depending on objective: object 2 ID", DocumentationAttribute.EInfoType.Unspecified)]
	public string Object2ID;
	[Documentation("Depending on objective: target", DocumentationAttribute.EInfoType.Unspecified)]
	public int Target;
}
