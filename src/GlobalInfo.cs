/*
 * Holds the game-wide state that carries from one map to the next: the map or save to load, money,
 * cargo, colonists, game type and campaign position. Cargo and colonists are built on first
 * request from item defaults and the selected loadout's recipe. LoadCargo later replaces them with
 * what the ship actually holds. Apply builds a MapInfo from skirmish settings, and Reset clears
 * the per-map fields before a new run.
 */
using JetBrains.Annotations;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, true)]
public class GlobalInfo
{
    [CanBeNull] public string filename;

    public static string filenameOverride;

    public enum GameType { SingleMap, Tutorial, Campaign }

#pragma warning disable CS0649
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
#pragma warning restore CS0649

    public MapInfo MapToLoad = null;

    public WorldMap worldMap;

    public int Money = 0;
    private List<ObjectType> cargo = null;
    public List<SerializableActorData> colonistData = null;
    public GameType gameType = GameType.SingleMap;
    public int tutorialNum = 0;

    public CampaignLoadoutInfo SelectedLoadout = null;

    public bool won = false;

    /// <summary>
    /// Maps CampaignSize 0–4 to an island count through the literal array. The default CampaignSize
    /// of 2 gives 11, and any value outside 0–4 throws IndexOutOfRangeException.
    /// </summary>
    public int IslandCount => new[] { 7, 9, 11, 13, 15 }[CampaignSize];

    [NotNull]
    public List<SerializableActorData> GetColonists()
    {
        // The list is rebuilt when it is null or empty, so a list emptied by LoadCargo (no player
        // actors) is refilled from the loadout on the next call. Without a selected loadout, the
        // fixed recipe string is parsed instead.
        if (colonistData == null || !colonistData.Any())
        {
            colonistData = new List<SerializableActorData>();

            // Only recipe entries whose type has actorInfo become colonists; item entries in the
            // same recipe are picked up by GetCargo.
            foreach (var toAdd in Util.ParseRecipeString(SelectedLoadout?.Content ?? "4*SettlerMale,4*SettlerFemale").Where(e => objectTypeRepo.Get(e).actorInfo != null))
            {
                colonistData.Add(new SerializableActorData
                {
                    name = null,
                    type = toAdd,
                    variation = -1
                });
            }
        }

        return colonistData;
    }

    [NotNull]
    public SerializableRepresentationOfGameState DeserializeGameState()
    {
        // Call this only while filename names a save. A missing filename and a failed
        // deserialization both surface as NullReferenceException, never as a null return.
        if (filename == null)
        {
            throw new NullReferenceException(nameof(filename));
        }

        var sr = WorldExporterImporter.DeserializeFromFile<SerializableRepresentationOfGameState>(filename);
        if (sr == null)
        {
            throw new NullReferenceException(nameof(sr));
        }

        // Inject is called on the deserialized state before it goes back to the caller, which then
        // runs its Deserialize steps.
        sr.Inject();
        return sr;
    }

    [NotNull]
    public List<ObjectType> GetCargo()
    {
        // Unlike GetColonists, only a null list triggers the default build; an empty list set by
        // LoadCargo is returned as is.
        if (cargo == null)
        {
            Debug.Log("Adding default loadout.");
            cargo = new List<ObjectType>();

            foreach (var obj in objectTypeRepo.ItemTypes)
            {
                if (obj.itemInfo != null && !obj.baseInfo.InvisibleToUser)
                {
                    // Each visible item type contributes DefaultCargo copies; for example, a type
                    // with DefaultCargo 3 appears three times, and zero adds none.
                    for (var i = 0; i < obj.itemInfo.DefaultCargo; i++)
                    {
                        cargo.Add(obj);
                    }
                }
            }

            // The loadout recipe is parsed again, and each visible item entry adds one more copy.
            // Entries whose type has no itemInfo, such as settlers, are skipped here.
            foreach (var loadoutComponent in Util.ParseRecipeString(SelectedLoadout?.Content ?? "4*SettlerMale,4*SettlerFemale"))
            {
                var ot = objectTypeRepo.Get(loadoutComponent);

                if (ot.itemInfo != null && !ot.baseInfo.InvisibleToUser)
                {
                    cargo.Add(ot);
                }
            }


        }

        return cargo;
    }

    public int MoneyOnMapStart = -1;

    public int CampaignSize = 2; //medium

    /// <summary>
    /// Where the player is in the campaign map
    /// </summary>
    public int currentIsland = -1;

    public void Apply([NotNull] SkirmishSettings skirmishSettings)
    {
        if (skirmishSettings == null)
        {
            throw new ArgumentNullException(nameof(skirmishSettings));
        }

        // Starts from a MapInfo with placeholder names and appends the elements of each non-null
        // modifier in list order, then copies the seed.
        MapToLoad = new MapInfo("<map>", "<map>");

        foreach (var skirmishSettingsModifier in skirmishSettings.modifiers)
        {
            if (skirmishSettingsModifier != null)
            {
                MapToLoad.AddRange(skirmishSettingsModifier.elements);
            }
        }

        MapToLoad.MapSeed = skirmishSettings.MapSeed;
    }

    public void LoadCargo([NotNull] IEnumerable<ActorCC> actors, [NotNull] TagRepo tagRepo)
    {
        if (actors == null)
        {
            throw new ArgumentNullException(nameof(actors));
        }

        // Without a ship instance nothing is captured, and cargo and colonistData keep their
        // previous values.
        if (ShipCC.instance != null)
        {
            var cargoHold = ShipCC.instance.cargoHold;

            Debug.Log("Loading: Loading items 1");
            var _items = tagRepo.Items.NotNull().ToList();
            Debug.Log("Loading: Loading items 2");
            foreach (var item in _items)
            {
                if (item != null)
                {
                    cargoHold.LoadItem(item);
                }
            }

            // Items held inside constructions are counted by bumping the content of their hold
            // entry, so they are carried over along with the loose items.
            Debug.Log("Loading: Loading items in constructions 1");
            var _items2 = tagRepo.GetItemsInConstructions().ToList();
            Debug.Log("Loading: Loading items in constructions 2");
            foreach (var item in _items2)
            {
                if (item != null)
                {
                    cargoHold.Get(item).content++;
                }
            }

            Debug.Log("Loading: Finalize");
            // The hold's type list replaces the cargo, so a later GetCargo returns it instead of
            // building the default loadout.
            cargo = cargoHold.AsTypeList();

            Debug.Log("Loading: Loading colonists");
            colonistData = (from actor in actors where actor != null && actor.faction == Faction.Player select SerializableActorData.Create(actor)).ToList();
            Debug.Log("Loading: Done loading");
        }
    }

    /// <summary>
    /// Clears per-map state only; gameType, tutorialNum, SelectedLoadout, CampaignSize,
    /// currentIsland and won keep their values.
    /// </summary>
    public void Reset()
    {
        Debug.Log("Global Info Reset");
        worldMap = null;
        cargo = null;
        colonistData = null;
        filename = null;
        MapToLoad = null;
        Money = 0;
        MoneyOnMapStart = -1;
    }
}
