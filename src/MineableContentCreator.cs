/*
 * Fills mineable content when an entity with MineableInfo is added. The content is the item names
 * parsed from MinesTo plus RandomLootAmount random item type names of the current campaign tier.
 * For AttachToSoil types, the object is parented to the first object on its tile, which takes the
 * content and a SpawnOnMine fallback. Other types keep the content on their own GameObject.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

#endregion

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false)]
public class MineableContentCreator : AbstractSystem<MineableInfo> {
    [Inject] [NotNull] ItemTypes itemTypes;
    [Inject] [NotNull] EverySecondManager everySecondManager;
    [Inject(Optional = true)] [CanBeNull] CampaignProgress campaignProgress;

    [NonSerialized]
    [NotNull]
    public List<GameObject> MineableGameObjects = new List<GameObject>();

    [NonSerialized]
    [NotNull]
    public List<string> MineableResources = new List<string>();

    public override void OnAddEntity(Entity<MineableInfo> newEntity) {
        if (this == null) throw new NullReferenceException("this == null ");
        var g = newEntity.gameObject;
        MineableGameObjects.Add(g);
        var i = newEntity.type;
        var list = new List<string>();
        // With no MinesTo the fixed list stays empty, and only random loot can fill it.
        if (i.MinesTo != null) list = Util.ParseRecipeString(i.MinesTo).ToList();
        g.Meta().SpawnOnMine = i.SpawnOnRemove;

        for (int j = 0; j < i.RandomLootAmount; j++) {
            // The tier comes from campaign progress, or 1 when none is injected. If no type has
            // that tier the result is null and that loot slot adds nothing.
            ObjectType randomType = itemTypes.Where(t => t != null && t.baseInfo.Tier == (campaignProgress?.Tier ?? 1)).RandomOrDefault();
            if (randomType != null)
                list.Add(randomType.name);
        }

        if (i.AttachToSoil) {
            // Ore visibility updates are driven by the shared once-per-second manager.
            g.AddComponentNotNull<OreVisibilityUpdater>().everySecond = everySecondManager;
            var stuffOnTile = TileManager.Get(g)?.stuffOnTile.FirstOrDefault();
            if (stuffOnTile != null) {
                var soilObject = stuffOnTile;
                var ac = soilObject.GetComponent<AnimationCC>();
                if (ac != null) {
                    ac.SetFrameManual(1);
                }


                // While game state is loading, the content lists are left untouched, and only
                // parenting and SpawnOnMine are set up.
                if (!SerializableRepresentationOfGameState.loading) {
                    MineableResources.AddRange(list);
                    stuffOnTile.AccessMineableContent().AddRange(list);
                }
                g.SetParent(soilObject, true);
                var meta = soilObject.Meta();
                // The soil keeps its own SpawnOnMine if it already has one; only an empty value
                // takes the ore's.
                meta.SpawnOnMine = meta.SpawnOnMine ?? i.SpawnOnRemove;
            }
            else {
                Debug.LogException(new Exception("attachto " + g.GetObjectType().name));
            }
        }
        else {
            MineableResources.AddRange(list);
            g.AccessMineableContent().AddRange(list);
            // MiningJobCC reads this flag to skip unlock registration for randomly filled content.
            g.Meta().randomMineableContent = i.RandomLootAmount > 0;
        }
    }
}
