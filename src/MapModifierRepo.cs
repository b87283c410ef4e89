/*
 * Singleton registry of map modifiers, keyed by asset name and filled from the asset loader when
 * it is constructed. The query members sort modifiers by their ModifierInfo component into
 * mandatory auto-spawn groups, ungrouped modifiers, grouped modifiers, terrain modifiers and
 * optional auto-spawn modifiers. Each query is a lazy LINQ view over the dictionary, so it
 * reflects the dictionary's contents at the time it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, true)]
public class MapModifierRepo
{
	[NotNull] public readonly Dictionary<string, MapModifierInfo> Modifiers = new Dictionary<string, MapModifierInfo>();

	[Inject]
	MapModifierRepo([NotNull] AssetLoader assetLoader)
	{
		// The loader hands loaded MapModifierInfo assets to AddToRepo as its callback.
		assetLoader.LoadAll<MapModifierInfo>(AddToRepo);
	}

	public void AddToRepo([NotNull] MapModifierInfo mi)
	{
		if (mi == null) throw new System.ArgumentNullException(nameof(mi));
		if (mi.name == null) throw new System.NullReferenceException(nameof(mi.name));
		// Dictionary.Add throws on a duplicate name, so no two modifiers can share a name.
		Modifiers.Add(mi.name, mi);
	}

	[NotNull] public MapModifierInfo Get([NotNull] string mi)
	{
		if (mi == null) throw new System.ArgumentNullException(nameof(mi));
		if (!Modifiers.ContainsKey(mi)) throw new System.Exception("Assertion failed: Modifiers.ContainsKey(" + mi + ")");
		var mapModifierInfo = Modifiers[mi];
		if (mapModifierInfo == null) throw new System.ArgumentNullException(nameof(mapModifierInfo));
		return mapModifierInfo;
	}

	[NotNull]
	public IEnumerable<string> GetMandatoryGroups()
	{
		// Modifiers without a ModifierInfo are dropped. Distinct collapses several qualifying
		// modifiers of one group into a single group name.
		return Modifiers.Values.Where(m => m != null).Select(m => m.CI<ModifierInfo>()).Where(m => m != null && m.GroupIsMandatory && m.AutoSpawn).Select(m => m.Group).Distinct();
	}

	/// <summary>
	/// A modifier with no ModifierInfo counts as ungrouped, because the null-conditional yields a
	/// null Group.
	/// </summary>
	[NotNull] public IEnumerable<MapModifierInfo> NonGroupModifiers => Modifiers.Values.Where(m => m != null && m.CI<ModifierInfo>()?.Group == null);

	[NotNull]
	public IEnumerable<IGrouping<string, MapModifierInfo>> GetModifierGroups => Modifiers.Values.Where(m => m?.CI<ModifierInfo>()?.Group != null).GroupBy(m => m.CI<ModifierInfo>()?.Group);

	/// <summary>
	/// A terrain modifier is an ungrouped modifier whose description key begins with
	/// Modifier.Terrain.
	/// </summary>
	public IEnumerable<MapModifierInfo> TerrainModifiers => NonGroupModifiers.Where(e => e != null && e.CINN<ModifierInfo>().Description.StartsWith("Modifier.Terrain"));

	[NotNull]
	public IEnumerable<MapModifierInfo> GetNonMandatoryModifiers()
	{
		// A missing ModifierInfo counts as not mandatory and not auto-spawn, so such modifiers are
		// excluded.
		return Modifiers.Values.Where(m => m != null && !(m.CI<ModifierInfo>()?.GroupIsMandatory ?? false) && (m.CI<ModifierInfo>()?.AutoSpawn ?? false));
	}
}
