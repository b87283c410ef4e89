/*
 * Turns the text spawn list of an ExactSpawnInfo into game objects. Spawn handles one line at a
 * time: it parses comma-separated key=value pairs and creates either a stockpile zone or a factory
 * object at the translated position. It then runs the build finalizer and applies each optional
 * key, such as name, task group, production or claim color. Objects given an id are kept in
 * namedObjects, which persists across Spawn calls, and GetNamedObject looks them up
 * case-insensitively. Each line has its own try block, so a bad line is logged and the remaining
 * lines still spawn.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class ExactSpawner
{
    [Inject,NotNull]
    private ObjectFactory objectFactory;

    [Inject,NotNull]
    private ObjectBuildFinalizer finalizer;

    [Inject,NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject,NotNull]
    private ZoneManager zoneManager;

    [Inject,NotNull]
    private NextFrameManager nextFrameManager;

    [InjectOptional,CanBeNull]
    private AssistedModeDaemon assistedModeDaemon;

    [Inject,NotNull,ItemNotNull]
    private List<ActorCC> actors;
    
    /// <summary>
    /// Keys are stored lower-cased. A repeated id throws on Add and ends the processing of the rest
    /// of that line.
    /// </summary>
    [NotNull]
    public Dictionary<string, GameObject> namedObjects = new Dictionary<string, GameObject>();

    [NotNull]
    public GameObject GetNamedObject([NotNull]string name)
    {
        // The name is lower-cased to match how Spawn stores ids. A missing name throws with the
        // list of known ids.
        if (!namedObjects.ContainsKey(name.ToLower()))
                throw new ArgumentException("Object with name " +name + " not found. ("+ namedObjects.Keys.Cat(",") + ")");
                
        return namedObjects[name.ToLower()].NN("Object with "+ name + " is null.");
    }
    
    [NotNull]
    public T GetNamedObject<T>([NotNull]string name) where T: Component
    {
        return GetNamedObject(name).GetComponentNotNull<T>();
    }
    
    public void Spawn([NotNull] ExactSpawnInfo exactSpawnInfo)
    {
        // Blank and whitespace-only lines are skipped.
        foreach (var spawn in exactSpawnInfo.Spawns.Split('\n'))
        {
            if (spawn.Trim().Equals("")) continue;

            try
            {
                // Example: 'type=Pig, x=3, y=4, id=Boss' gives the keys type, x, y and id with
                // trimmed values; keys are lower-cased but values keep their case. A pair without
                // '=' or a repeated key throws, and the line is skipped.
                var spawndata = spawn.Split(',').Where(e=> e != null).ToDictionary(e => 
                    e.Split('=').NN("?")[0].NN("?").ToLower().Trim(), 
                        e => e.NN("?").Split('=')[1].NN("?").Trim());

                var type = spawndata["type"].NN("type").ToLower();
                var x = spawndata["x"].NN("x").ToFloat() + exactSpawnInfo.Translate.x;
                // The map y coordinate takes the translation's z component. With Translate (1, 0,
                // 2), x=3 and y=4 become 4 and 6.
                var y = spawndata["y"].NN("y").ToFloat() +exactSpawnInfo.Translate.z;
                // Rotation defaults to 0 and faction defaults to Neutral when the key is absent.
                var rot = (spawndata.ContainsKey("rot")) ? spawndata["rot"].NN("rot").ToInt() : 0;
                var fac = (Faction)((spawndata.ContainsKey("faction")) ? spawndata["faction"].NN("faction").ToFaction() : Faction.Neutral);

                GameObject? created = null;

                if (type == "stockpilezone")
                {
                    // The zone covers the 2x2 block starting at the truncated position. For
                    // example x=4.7, y=6 gives the tiles (4,6), (5,6), (4,7) and (5,7).
                    var tiles = new[]{TileManager.GetNotNull((int)x,(int)y),TileManager.GetNotNull((int)x+1,(int)y),
                        TileManager.GetNotNull((int)x,(int)y+1),TileManager.GetNotNull((int)x+1,(int)y+1)};

                    var sgo = zoneManager.CreateOrExpandZone<StockpileZoneCC>(tiles);
                    if (sgo == null) throw new NullReferenceException(nameof(sgo));
                    created = sgo.gameObject;
                    if (spawndata.ContainsKey("name")) sgo.UpdateName(spawndata["name"]);
                }
                else if (type == "singlestockpile")
                {
                    var tiles = new[]{TileManager.GetNotNull((int)x,(int)y)};

                    var sgo = zoneManager.CreateOrExpandZone<StockpileZoneCC>(tiles);
                    if (sgo == null) throw new NullReferenceException(nameof(sgo));
                    created = sgo.gameObject;
                    if (spawndata.ContainsKey("name")) sgo.UpdateName(spawndata["name"]);
                }
                else
                {
                    // Any other type goes through the object factory. Types that have item info
                    // are then dropped onto the tile they were created on.
                    created = objectFactory.Create(type, x, y, null,  0.0f,  rot, -1, fac, true);

                    if (objectTypeRepo.Get(type).itemInfo != null)
                    {
                        var tile = created.GetTile();
                        tile?.ProcessDrop(created, null, true, true);
                    }
                }

                finalizer.Process(created);
                created.GetComponent<PlantCC>()?.Grow(10000, true);

                if (spawndata.ContainsKey("id")) namedObjects.Add(spawndata["id"].NN("?").ToLower(), created);
                if (spawndata.ContainsKey("name"))
                {
                    created.GetComponent<ActorCC>()?.UpdateName(spawndata["name"].NN("name"));
                    
                    var nameOwners = created.GetComponents<INameOwner>();
                    foreach (var nameOwner in nameOwners)
                        nameOwner.UpdateName(spawndata["name"].NN("?"));
                }
                if (spawndata.ContainsKey("taskgroup"))
                    created.GetComponent<ActorCC>()?.workSystem.preference.SetTaskGroup(spawndata["taskgroup"], true);
                if (spawndata.ContainsKey("plant"))
                    created.GetComponent<IFarmProductionSelection>()?.ToggleProduct(objectTypeRepo.Get(spawndata["plant"].NN("?")));
                if (spawndata.ContainsKey("claimcolor"))
                {
                    var claim = created.GetComponent<PlayerClaimCC>();
                    // Claim color and assigned zone are applied in a callback on the next frame.
                    // The closure captures spawndata, and an int.Parse error then surfaces in that
                    // callback, outside this line's try block.
                    nextFrameManager.Register(()=> { if (claim != null) claim.SetColor(int.Parse(spawndata["claimcolor"])); });
                }
                if (spawndata.ContainsKey("assignedzone"))
                {
                    var actor = created.GetComponent<ActorCC>();
                    if (assistedModeDaemon != null)
                        assistedModeDaemon.skipZones = true; 
                    nextFrameManager.Register(()=>{if (actor!= null) 
                    { 
                        actor.colorRestriction.DeactivateAll();
                        // All color restrictions are cleared first, so the actor ends up limited
                        // to the single given zone number.
                        actor.colorRestriction.Activate(int.Parse(spawndata["assignedzone"]));
                    }});
                }
                if (spawndata.ContainsKey("typefilter"))
                {
                    // Type filters and productions take several names joined by '+', for example
                    // production=Plank+Rope.
                    var filters = spawndata["typefilter"].NN("typefilter").Split('+');
                    foreach(var ftype in filters)
                        created.GetComponent<ITypeFilterOwner>().NN("ITypeQualityFilterOwner").GetTypeFilter().AddType(objectTypeRepo.Get(ftype));
                }
                if (spawndata.ContainsKey("production"))
                {
                    var ftypes = spawndata["production"].NN("production").Split('+');
                    foreach(var ftype in ftypes)
                    {
                        var ps = created.GetComponent<IProductionSelection>();
                        // Every recipe with an output whose name matches case-insensitively is
                        // toggled. A name that matches no recipe is only logged.
                        var recipes = ps.GetPossibleRecipes().Where(r => r != null && r.outputs.Any<ObjectType>(o => o.name.ToLower() == ftype.ToLower()));
                        foreach (var recipe1 in recipes)
                            ps.ToggleRecipe(recipe1);

                        if (!recipes.Any())
                            Debug.LogError($"No recipe to produce {ftype}");
                    }
                }

                // Objects with an EnemyClaimCC receive the enemy-faction actors known at this
                // point, plus an empty second list.
                created.GetComponent<EnemyClaimCC>()?.InitLists(actors.Where(a => a.faction == Faction.Enemy).ToList(),
                    new List<ActorCC>());
            }
            catch (Exception e)
            {
                // The message includes the offending line, so a malformed entry can be found in
                // the log.
                Debug.LogException(new Exception($"Error parsing line [{spawn}]. \n{e}", e));
            }
        }
    }
}
