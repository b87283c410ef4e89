/*
 * Map data describing one group of objectives: the texts it shows, its ID, what it waits for
 * before starting, the buttons it unlocks, and whether it is a bonus or tutorial.
 */
using System;
using JetBrains.Annotations;
using Objectives;

[Serializable]
[Documentation("A group of objectives (e.g. setup a workshop). ", DocumentationAttribute.EInfoType.MapModifier)]
public class ObjectiveGroupInfo : ComponentInfo
{
	[Documentation("Description string of this objective group.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Description;
	[Documentation("String to display when objective group is complete.", DocumentationAttribute.EInfoType.Unspecified)]
	public string OutroText;
	[Documentation("String to display on loading screen.", DocumentationAttribute.EInfoType.Unspecified)]
	public string IntroText;
	/// <summary>
	/// ObjectiveInfo records join this group by carrying the same GroupID string.
	/// </summary>
	[Documentation("ID of this group (use in related ObjectiveInfos).", DocumentationAttribute.EInfoType.Unspecified)]
	public string GroupID;
	/// <summary>
	/// WaitFor holds another group's GroupID, so groups can be chained in order.
	/// </summary>
	[Documentation("Wait for group with this id befor beginning this group.", DocumentationAttribute.EInfoType.Unspecified)]
	public string WaitFor;
	[Documentation("Buttons to unlock when this group begins.", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] UnlockButtons;
	[Documentation("Wait for x seconds before showing this group. ", DocumentationAttribute.EInfoType.Unspecified)]
	public int WaitForSeconds;
	[Documentation("Optional objective group, can complete map without doing this.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool Bonus;
	/// <summary>
	/// The initializer keeps -1 unless the data overwrites it.
	/// </summary>
	[Documentation("Number of this tutorial. Leave at -1 if no tutorial.", DocumentationAttribute.EInfoType.Unspecified)]
	public int TutorialNum = -1;
	[Documentation("(Internal) function to generate objectives.", DocumentationAttribute.EInfoType.Unspecified)]
	public string ObjectiveGenerator;
}
