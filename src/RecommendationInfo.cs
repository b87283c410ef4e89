/*
 * Serializable component data for one recommendation: the items to produce, an optional localized
 * title, a coin reward and a priority, each described by Documentation attribute text.
 */
using System;

using JetBrains.Annotations;

[Serializable]
[Documentation("Recommendations.", DocumentationAttribute.EInfoType.General)]
public class RecommendationInfo : ComponentInfo
{
	[Documentation("Items and buildings to be produced.", DocumentationAttribute.EInfoType.Unspecified)]
	[NotNull]
	public string Items;

	[Documentation("Title of the recommendation (localization reference, leave empty for 'set up...').", DocumentationAttribute.EInfoType.Unspecified)]
	[CanBeNull]
	public string Title;

	[Documentation("Reward (coins).", DocumentationAttribute.EInfoType.Unspecified)]
	public int Reward;

	[Documentation("Priority (Overrides order in which recommendations show up. Leave empty to sort by reward).",
		DocumentationAttribute.EInfoType.Unspecified)]
	public int Priority;

	public override string ToString()
	{
		// Yields the items text, an arrow, then the reward, e.g. Items "X" with Reward 50 gives
		// "X→50".
		return $"{Items}→{Reward}";
	}
}
