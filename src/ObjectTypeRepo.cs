/*
 * Keeps the game's object types in a registry keyed by lower-cased name and builds the tooltip
 * lines shown for each type. ObjectTypeRepo fills its dictionary from loaded assets and later from
 * mod data through Add. It answers lookups and derives filtered views such as items, tools and
 * water. Once the scene is known, it schedules a one-time InitStrings pass that prepares every
 * type's strings and then its tooltip. ItemTypes snapshots the visible items at injection time.
 * ObjectTypeTextInfo reads the repository to turn each type's info parts into the ordered tooltip
 * lines.
 */
using JetBrains.Annotations;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Zenject;
// ReSharper disable ExpressionIsAlwaysNull

[Bind(Bind.From.New, Bind.As.Single)]
public class ObjectTypeRepo
{
	[Inject, NotNull]
	private CollectionModificationProcessor modificationProcessor;
	
	[Inject, NotNull]
	private ObjectTypeTextInfo objectTypeTextInfo;

	[Inject, NotNull]
	private ActiveSceneType activeSceneType;

	[Inject]
	private void Init([NotNull] NextFrameManager5 nextFrameManager5)
	{
		// Strings are only scheduled when a scene type is known; with Unknown, InitStrings must be
		// called by other code or never runs.
		if (activeSceneType != ActiveSceneType.Unknown)
			nextFrameManager5.Register(InitStrings);
	}

	public void InitStrings()
	{
		// Two separate loops so that every type's InitStrings has finished before any InitTooltip
		// starts, because the tooltip builders read the localized names of other types such as
		// tiles, tools and foods.
		foreach (ObjectType objectType in All)
			objectType.InitStrings();
		foreach (ObjectType objectType in All)
			objectType.InitTooltip(objectTypeTextInfo);
	}

	[NotNull]
	public readonly Dictionary<string, ObjectType> objecttypes = new Dictionary<string, ObjectType>();

	[NotNull]
	private Dictionary<string, ObjectType> buffered = new Dictionary<string, ObjectType>();

	[Inject]
	private ObjectTypeRepo([NotNull] AssetLoader assetLoader)
	{
		// ReSharper disable once UnusedVariable
		assetLoader.LoadAll<ObjectType>(ot => Add(ot, false));
	}

	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> All => objecttypes.Values;

	[NotNull, ItemNotNull]
	public ObjectType[] ItemTypes
	{
		get
		{
			// Computed on first access and then reused; types added after that first call do not
			// appear in the cached array.
			if (_ItemTypes == null)
				_ItemTypes = All.Where(ot => ot.IsItem).ToArray();
			return _ItemTypes;
		}
	}

	private ObjectType[] _ItemTypes;


	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> ToolTypes
	{
		get
		{
			// Tools are sorted by tier first, and tools of equal tier are sorted alphabetically by
			// display name.
			return All.Where(ot => ot.toolInfo != null).OrderBy(ot => ot.baseInfo.Tier).ThenBy(ot => ot.localizedName);
		}
	}


	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> WaterTypes
	{
		get
		{
			return All.Where(ot => ot.itemInfo != null && ot.itemInfo.IsWater);
		}
	}

	/// <summary>
	/// Yields exactly the same sequence as All.
	/// </summary>
	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> AllWhichNeedIcons => objecttypes.Values;

	[MethodImpl(MethodImplOptions.AggressiveInlining), NotNull, Pure]
	public ObjectType Get([NotNull] string _name)
	{
		if (_name == null)
			throw new ArgumentNullException(nameof(_name));
		// A cached name skips lower-casing and the dictionary check altogether.
		if (buffered.ContainsKey(_name))
			return buffered[_name];
		// The name is lower-cased but not trimmed, unlike in SafeGet, so " wood" will not match.
		string name = _name.ToLower();
		if (!objecttypes.ContainsKey(name))
		{
			Debug.LogError(new Exception("Object Type '" + name + "' not found."));
			// A missing name is logged and resolved to the "betanium" entry instead, so Get never
			// returns null. The substitute is also cached under the missing name, so later calls
			// with that name return it without logging again.
			name = "betanium";
		}

		ObjectType temp = objecttypes[name];
		if (temp == null)
			throw new ArgumentNullException(nameof(temp));
		buffered.Add(_name, temp);
		return temp;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining), CanBeNull, Pure]
	public ObjectType SafeGet([CanBeNull] string _name)
	{
		if (_name == null)
			return null;
		// Lower-cases and trims before the lookup; for example " Wood " becomes "wood". A missing
		// name returns null after logging, and the result is not cached.
		string name = _name.ToLower().Trim();
		if (!objecttypes.ContainsKey(name))
		{
			Debug.LogError(new Exception("Object Type '" + name + "' not found."));
			return null;
		}

		return objecttypes[name];
	}

	public void Add(ObjectType t, bool extendIfPossible, [CanBeNull] string basefilename = null, [CanBeNull] UserModInfoCollection umic = null)
	{
		if (t == null)
			throw new NullReferenceException(nameof(t));
		if (t.name == null)
			throw new NullReferenceException(nameof(t.name));

		// With extendIfPossible set and an existing entry, t is not registered itself; it is
		// applied onto the existing type, which stays in the dictionary.
		if (extendIfPossible && objecttypes.ContainsKey(t.name.ToLower()))
		{
			var objectType = objecttypes[t.name.ToLower()].NN("?");
			modificationProcessor.Apply(t, objectType);
			if (basefilename != null)
			{
				// For example, with basefilename "mods/x" and name "Tree", the code looks for
				// "mods/x/objects/Tree/Tree.vox" or "Tree1.vox". If either exists, the type's
				// basefilename becomes "mods/x/objects/Tree/Tree" (no extension) and its cached
				// prefabs are invalidated so they are rebuilt from the new path.
				string path = Path.Combine(basefilename, "objects", t.name);
				string voxFile = Path.Combine(path, $"{t.name}.vox");
				string voxFile1 = Path.Combine(path, $"{t.name}1.vox");
				if (File.Exists(voxFile) || File.Exists(voxFile1))
				{
					objectType.basefilename = Path.Combine(path, t.name);
					objectType.modelInfo.InvalidatePrefabs();
				}
			}
			return;
		}

		// A duplicate name is only logged; execution continues, and the new type goes into the
		// same key if its prefabs exist.
		if (objecttypes.ContainsKey(t.name.ToLower()))
			Debug.LogException(new Exception("Type " + t.name + " already exists."));
		// Types whose prefabs cannot be found are never registered. The error goes to the mod's
		// log when one is given, otherwise to the Unity log.
		if (ModelInfo.PrefabsExist(t.basefilename))
		{
			objecttypes.AddReplace(t.name.ToLower(), t);
		}
		else
		{
			string s = "Missing prefabs for " + t.name + ", skipping import.";
			if (umic != null)
				umic.LogError(s);
			else
				Debug.LogException(new Exception(s));
		}
	}
}

[Bind(Bind.From.New, Bind.As.Single)]
public class ItemTypes : List<ObjectType>
{
	[Inject]
	private void Init([NotNull] ObjectTypeRepo r)
	{
		// Leaves out null, non-item and user-invisible types. Ordering by a bool puts non-tools
		// (false) before tools (true), and OrderBy keeps the dictionary order within each group.
		foreach (ObjectType ot in r.objecttypes.Values
			.Where(ot => ot != null && ot.IsItem && !ot.InvisibleToUser)
			.OrderBy(ot => ot.toolInfo != null))
		{
			Add(ot);
		}
	}
}

[Bind(Bind.From.New, Bind.As.Single)]
public class ObjectTypeTextInfo
{
	[Inject, NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject, NotNull]
	private Localization localization;

	[Inject, NotNull]
	private RecipeUtil recipeUtil;

	[Inject, NotNull]
	private TaskGroupRepo taskGroupRepo;

	[Inject, NotNull]
	private ObjectTypeTextInfoProduction productionTextInfo;

	[NotNull]
	public IEnumerable<string> GetTooltipTexts([NotNull] ObjectType type)
	{
		// Sections are appended in this fixed order, and each builder adds nothing when the type
		// lacks the relevant info.
		var TooltipTexts = new List<string>();
		try
		{
			TooltipTexts.Add(type.localizedDesc);

			productionTextInfo.AddTexts(TooltipTexts, type);

			AddMinedFromText(TooltipTexts, type);
			AddRecipieText(TooltipTexts, type);
			AddWorkshopText(TooltipTexts, type);
			AddDecorationText(TooltipTexts, type);
			AddHousingText(TooltipTexts, type);
			AddSocialText(TooltipTexts, type);
			AddPlantText(TooltipTexts, type);
			AddMinableText(TooltipTexts, type);
			AddActorText(TooltipTexts, type);
			AddAnimalText(TooltipTexts, type);
			AddLocomotiveText(TooltipTexts, type);
			AddClaimText(TooltipTexts, type);
			AddToolText(TooltipTexts, type);
			AddItemText(TooltipTexts, type);
			AddRoadText(TooltipTexts, type);
		}
		catch (Exception e)
		{
			// The failure is written to the owning mod's log when there is one and is always
			// rethrown with the type name, so a single bad type stops the tooltip build.
			if (type.mod != null)
				type.mod.LogError("Error creating tooltips for " + type.name+":\n"+e);
			throw new Exception("Error creating tooltips for " + type.name, e);
		}

		return TooltipTexts;
	}

	[NotNull]
	public IEnumerable<ObjectType> ConstructedFrom([NotNull] ObjectType type)
	{
		// A missing recipe yields a null string for ParseRecipeString. Duplicate ingredient names
		// are collapsed before resolving, and unknown names resolve to Get's fallback type.
		return Util.ParseRecipeString(type.recipeInfo?.Ingredients).Distinct().Select(objectTypeRepo.Get);
	}

	public void AddToolText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<ToolInfo>(out var pi))
		{
			if (pi == null)
				throw new NullReferenceException(nameof(pi));
			// Both the task group name and the base effect are passed as format arguments to
			// localized templates.
			TooltipTexts.Add("#stats " + localization.Get("UI.ToolTaskType", localization.Get("TaskGroup." + pi.TaskType)));
			TooltipTexts.Add("#stats " + localization.Get("UI.ToolBaseEffect", pi.BaseEffect.ToString()));
		}
	}

	public void AddClaimText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.claimInfo != null)
			TooltipTexts.Add("#product " + localization.Get("UI.ClaimRange", type.claimInfo.ClaimRange.ToString()));
	}

	public void AddItemText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<ItemInfo>(out var ii))
		{
			if (ii == null)
				throw new NullReferenceException(nameof(ii));
			string s = localization.Get("UI.ItemInfo") + "\n";
			s += "  " + localization.Get("UI.ItemTier", type.baseInfo.Tier.ToString()) + "\n";
			if (ii.IsFood)
				s += "  ##Food (" + localization.Get("UI.Saturation") + ": " + (int) ii.FoodValue + "%)\n";
			if (ii.IsDrink)
				s += "  ##Drink (" + localization.Get("UI.Saturation") + ": " + (int) ii.FoodValue + "%)\n";
			string weightText = localization.Get("UI.Weight.Normal");
			// Weight bands: 0.75 or below reads Light, 1.5 or above reads Heavy, and anything
			// between (for example 1.0) reads Normal.
			if (ii.Weight <= 0.75f)
				weightText = localization.Get("UI.Weight.Light");
			if (ii.Weight >= 1.5f)
				weightText = localization.Get("UI.Weight.Heavy");
			s += "  " + localization.Get("UI.Weight", weightText);
			if (ii.IsWater)
				s += "  " + localization.Get("UI.IsWater") + "\n";
			TooltipTexts.Add(s);
		}
	}

	public void AddRoadText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<RoadInfo>(out var ri))
		{
			if (ri == null)
				throw new NullReferenceException(nameof(ri));
			// SpeedBonus is a fraction shown as a percentage; for example 0.25 is shown as "25".
			TooltipTexts.Add(localization.Get("UI.SpeedBonus", (ri.SpeedBonus * 100).ToString()));
		}
	}

	public void AddPlantText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<PlantInfo>(out var pi))
		{
			if (pi == null)
				throw new NullReferenceException(nameof(pi));
			string s = localization.Get("UI.PlantInfo") + "\n";
			s += "  " + localization.Get("UI.GrowTime", pi.GrowTime.ToString()) + "\n";
			s += "  " + localization.Get("UI.GrowthRateDay", Mathf.RoundToInt(pi.GrowthRateDay * 100).ToString()) + "\n";
			s += "  " + localization.Get("UI.GrowthRateNight", Mathf.RoundToInt(pi.GrowthRateNight * 100).ToString()) + "\n";
			s += "  " + localization.Get("UI.WaterUsage", Mathf.RoundToInt(pi.WaterUsage * 100).ToString()) + "\n";
			// Lists fertile tiles; an empty GrowsOnTile means every fertile tile. Otherwise a tile
			// qualifies when its name occurs as a substring of GrowsOnTile. Tiles sharing a
			// display name are merged, and the first one's name is used for the marker.
			string t = objectTypeRepo.All
				.Where(e => e.tileInfo != null && e.tileInfo.Fertile && (string.IsNullOrEmpty(pi.GrowsOnTile) || pi.GrowsOnTile.Contains(e.name)))
				.GroupBy(o => o.localizedName)
				.Select(g => "  #" + g.FirstOrDefault()?.name +"# "+ g.Key)
				.Cat("\n");
			s += "  " + localization.Get("UI.GrowsOn") + ":\n" + t;
			TooltipTexts.Add(s);
			if (type.mineableInfo != null)
			{
				int lvl = type.mineableInfo.RequiredToolLevel;
				string str;
				// A level of 1 or below needs no tool. For example, level 3 lists every Mining or
				// Agriculture tool with base effect 3 or more, weakest first, and skips a tool
				// with effect 2.
				if (lvl <= 1)
				{
					str = localization.Get("UI.RequiredTool.None");
				}
				else
				{
					string toolname = objectTypeRepo.All
						.Where(tool => tool.toolInfo != null && ((tool.toolInfo.TaskType == "Mining") || (tool.toolInfo.TaskType == "Agriculture")) && tool.toolInfo.BaseEffect >= lvl).OrderBy(tool => tool.toolInfo.BaseEffect)
						.Select(tool => tool.localizedName).Cat(", ");
					str = localization.Get("UI.RequiredToolPlant.Lvl", toolname);
				}
				TooltipTexts.Add(str);
			}
		}
	}

	private void AddMinableText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		// Types that are mineable but have ShowInUI off produce no section here, and they are also
		// left out of MinedFrom.
		if (type.mineableInfo != null && type.mineableInfo.ShowInUI)
		{
			IEnumerable<ObjectType> res = Util.ParseRecipeString(type.mineableInfo.MinesTo).Select(objectTypeRepo.Get);
			if (res.Any())
			{
				// Identical results are grouped and counted, so a MinesTo list that yields the
				// same type twice shows as one "2x" line.
				string t = res
					.Where(e => e != null)
					.GroupBy(e => e)
					.Select(e => (e.Key, e.Count()))
					.Select(o => $"  {o.Item2}x #{o.Item1.name}# {o.Item1.localizedName}")
					.Cat("\n");
				TooltipTexts.Add(localization.Get("UI.CanBeMined") + ":\n" + t);
			}
		}
	}

	public void AddLocomotiveText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.locomotiveInfo != null)
		{
			// The speed and acceleration units are appended as literal text after the localized
			// values.
			TooltipTexts.Add("#product " + localization.Get("UI.MaxSpeed", type.locomotiveInfo.MaxSpeed.ToString()) + " t/s");
			TooltipTexts.Add("#product " + localization.Get("UI.Acceleration", type.locomotiveInfo.Acceleration.ToString()) + " t/s²");
			TooltipTexts.Add("#product " + localization.Get("UI.Price", type.locomotiveInfo.Price.ToString()));
		}
	}

	private void AddWorkshopText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<AbstractWorkshopInfo>(out var wi))
		{
			if (wi == null)
				throw new NullReferenceException(nameof(wi));
			// producedHere is appended as it is, after a "<br>" break.
			TooltipTexts.Add(localization.Get("UI.ProducedHere") + ":<br>" + wi.producedHere);
		}
	}

	private string ToText([NotNull] ObjectType _type)
	{
		// Produces the indented "#name# display name" line format that the list sections here
		// share.
		return "  #" + _type.name + "# " + _type.localizedName;
	}

	private void AddMinedFromText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		List<ObjectType> blueprintsWhichMineToThis = MinedFrom(type);
		if (blueprintsWhichMineToThis.Any())
		{
			string t1 = localization.Get("UI.MinedFrom") + ":\n" + blueprintsWhichMineToThis.Select(ToText).Cat("\n");
			TooltipTexts.Add(t1);
		}
	}

	[NotNull]
	public List<ObjectType> MinedFrom([NotNull] ObjectType type)
	{
		// Matches by substring against the raw MinesTo string of every mineable type that is shown
		// in the UI.
		return objectTypeRepo.All
					.Where(e => e.mineableInfo != null && e.mineableInfo.ShowInUI && e.mineableInfo.MinesTo != null && e.mineableInfo.MinesTo.Contains(type.name)).ToList();
	}

	private void AddRecipieText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<BuildingRecipeInfo>(out var ri))
		{
			if (ri == null)
				throw new NullReferenceException(nameof(ri));
			string text = localization.Get("UI.BuiltFrom")+":\n" + recipeUtil.BuiltFromLocalized(ri);
			// A note for multi-build appears only when one build yields more than one.
			if (ri.MultiBuild > 1)
				text += "\n" + localization.Get("UI.BuiltFrom.Multibuild", ri.MultiBuild.ToString());

			int lvl = ri.RequiredToolLevel;
			if (lvl <= 1)
			{
				text += "\n" + localization.Get("UI.RequiredTool.None");
			}
			else
			{
				// Unlike plant tools, only the single weakest Crafting tool that meets the level
				// is named. If no tool qualifies, the line reads "??".
				ObjectType tool = objectTypeRepo.All.Where(t => t.toolInfo != null && t.toolInfo.TaskType == "Crafting" && t.toolInfo.BaseEffect >= lvl).OrderBy(t => t.toolInfo.BaseEffect).FirstOrDefault();
				if (tool == null)
					text += "\n??";
				else
					text += "\n" + localization.Get("UI.RequiredTool.Lvl", tool.localizedName);
			}

			if (ri.InstaBuild)
				text += "\n" + localization.Get("UI.BuildInstantly");
			TooltipTexts.Add(text);
		}
	}

	public void AddSocialText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<SocialBuildingInfo>(out var sbi))
			TooltipTexts.Add(localization.Get("UI.SocialBuilding"));
	}

	public void AddHousingText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<HouseInfo>(out var house))
		{
			if (house == null)
				throw new NullReferenceException(nameof(house));
			// Quality 3 or more reads High, and anything lower reads Low; the capacity is the
			// second argument.
			string arg = house.HousingQuality >= 3 ? localization.Get("UI.HousingValue.High") : localization.Get("UI.HousingValue.Low");
			TooltipTexts.Add(localization.Get("UI.HousingValue", arg, house.HousingCapacity.ToString()) ?? "");
		}
	}

	public void AddDecorationText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI<DecorationInfo>(out var deco))
		{
			if (deco == null)
				throw new NullReferenceException(nameof(deco));
			// The decoration value is always passed as "1", and the range is rounded to a whole
			// number.
			TooltipTexts.Add("#happy " + localization.Get("UI.DecorationValue", "1", Mathf.RoundToInt(deco.Range).ToString()));
		}
	}

	public void AddActorText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		// Pasture animals are left out here because AddAnimalText covers them.
		if (type.HasCI<ActorInfo>(out var ai) && !type.HasCI<PastureAnimalInfo>(out _))
		{
			if (ai == null)
				throw new NullReferenceException(nameof(ai));
			string s = localization.Get("UI.ActorInfo") + "\n";
			s += "  " + localization.Get("UI.MovementSpeed", ai.Speed.ToString()) + "\n";
			if (ai.TaskGroups.Contains("Combat"))
				s += "  " + localization.Get("UI.DamageUnarmed", ai.UnarmedMeleeAttack.ToString()) + "\n";
			if (type.HasCI(out HitpointInfo hp) && hp != null)
				s += "  " + localization.Get("UI.HitpointMax", hp.MaxHitpoints.ToString()) + "\n";
			// Task group names that the repository cannot resolve, or groups that are not
			// selectable, are dropped from the list.
			s += "  " + localization.Get("UI.TaskGroups", ai.TaskGroups.Select(taskGroupRepo.Get).Where(tg => tg != null && tg.Selectable).Select(tg => tg.LocalizedName).Cat(", ")) + "\n";
			if (ai.Eats != null)
				s += "  " + localization.Get("UI.Eats", ai.Eats.Where(e => e != null).Select(food => objectTypeRepo.Get(food).localizedName).Cat(", ")) + "\n";
			if (ai.Drinks != null)
				s += "  " + localization.Get("UI.Drinks", ai.Drinks.Where(e => e != null).Select(drink => objectTypeRepo.Get(drink).localizedName).Cat(", ")) + "\n";

			// Trim removes the trailing newline left by the last line that was added.
			TooltipTexts.Add(s.Trim());
		}
	}

	private void AddAnimalText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out PastureAnimalInfo pai) && pai != null && !string.IsNullOrEmpty(pai.Yield))
		{
			// The yield name is resolved through Get, so an unknown yield shows the fallback type
			// rather than failing.
			var objectType = objectTypeRepo.Get(pai.Yield);
			string t = "#"+objectType.name+"# " + objectType.localizedName;
			TooltipTexts.Add(localization.Get("UI.PastureYield", t, pai.YieldInterval.ToString()));
		}

		if (type.HasCI(out DomesticAnimalInfo dai) && dai != null)
		{
			TooltipTexts.Add(localization.Get("UI.DomesticAnimal") + "<br>" + localization.Get("UI.DomesticAnimal.Desc"));
		}
	}
}
