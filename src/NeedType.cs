/*
 * Data for one need: low and critical thresholds and a start level on a 0-100 scale, a change per
 * minute, a UI icon and the actions that resolve it. The localized name and description come from
 * the keys "Need.<name>" and "Need.<name>.Desc". Localization is injected lazily, so it is
 * resolved on the first read of either property.
 */
using JetBrains.Annotations;
using Zenject;

[Documentation("Need type. (e.g. food or drink)", DocumentationAttribute.EInfoType.Data)]
public class NeedType : ComponentInfo
{
	[Documentation("Level it which need is considered low (0-100).", DocumentationAttribute.EInfoType.Unspecified)]
	public float lowBelow;
	[Documentation("Level it which need is considered critical (0-100).", DocumentationAttribute.EInfoType.Unspecified)]
	public float criticalBelow;
	[Documentation("Fulfillment level at the start of the game (0-100).", DocumentationAttribute.EInfoType.Unspecified)]
	public float StartFulfillment = 80f;
	[Documentation("Level change per minute.", DocumentationAttribute.EInfoType.Unspecified)]
	public float changePerMinute;
	[Documentation("Need affects neutral animals.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool AffectsNeutrals;
	[Documentation("Icon to use for need in UI.", DocumentationAttribute.EInfoType.Unspecified)]
	[NotNull]
	public string icon = "Close";
	[Documentation("Actions to perform when need is low.", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] ActionsToSolve;
	[Inject] [NotNull] private LazyInject<Localization> localization;

	[NotNull] public string localizedName => localization.Value.NN("localization.Value").Get("Need." + name);
	[NotNull] public string localizedDesc => localization.Value.NN("localization.Value").Get("Need." + name + ".Desc");
}
