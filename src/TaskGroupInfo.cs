/*
 * Data for one task group: an experience multiplier, a priority (lower values sort first in
 * TaskGroupRepo), two default on-states (one of them for animals), a UI icon, whether the player
 * can toggle it, and whether it has a tool. The localized texts come from the keys
 * "TaskGroup.<name>" and "TaskGroup.<name>.Desc" through lazily injected Localization.
 */
using JetBrains.Annotations;
using Zenject;

[Documentation("A task group (e.g. agriculture).", DocumentationAttribute.EInfoType.Data)]
public class TaskGroupInfo : ComponentInfo
{
	[Documentation("Multiplicator of exp gain.", DocumentationAttribute.EInfoType.Unspecified)]
	public float ExperienceFactor;
	[Documentation("Relative priority (lower = higher)", DocumentationAttribute.EInfoType.Unspecified)]
	public float Priority;
	[Documentation("1 for on by default.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool DefaultPriority;
	[Documentation("1 for on by default.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool DefaultPriorityForAnimals;
	[Documentation("Icon to use for task group in UI.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Icon;
	[Documentation("Can be toggled on/off by player. (E.g. need fulfillment cannot be switched off).", DocumentationAttribute.EInfoType.Unspecified)]
	public bool Selectable = true;
	[Documentation("There is a tool associated with this group.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool HasTool;
	[Inject] [NotNull] private LazyInject<Localization> localization;

	[NotNull] public string LocalizedName => localization.Value.NN("localization.Value").Get("TaskGroup." + name);
	[NotNull] public string LocalizedDesc => localization.Value.NN("localization.Value").Get("TaskGroup." + name + ".Desc");
}
