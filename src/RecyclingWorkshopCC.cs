/*
 * Runs a recycling workshop that breaks an item back into the inputs of its recipe.
 * GetItemToRecycle scans the input stockpiles for the first item whose type has a recipe with
 * inputs. ExecuteRecycling then looks that recipe up again, spawns one object per recipe input,
 * destroys the item, has the actor pick up the first spawned object and returns a transport task
 * for all of them. The stockpile collections are exposed through the input and output interfaces,
 * but the workshop delivers no types and propagates nothing. Both collections are saved as JSON
 * strings and restored after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable once CheckNamespace
[Serializable]
public sealed class RecyclingWorkshopCC : BuildingCC<RecyclingWorkshopInfo>, IOutputStockpiles, IInputStockpiles, IDeconstructable
{
    [Inject] [NotNull] public StockpileCollection outputStockpiles;
    [Inject] [NotNull] public StockpileCollection inputStockpiles;
    [Inject] [NotNull] public ObjectFactory objectFactory;
    [Inject] [NotNull] public ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] public TransportJobFactory transportJobFactory;

    [SerializeField] private string _outputstockpiles;
    [SerializeField] private string _inputstockpiles;
    
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        // Existing collections are kept and only missing ones are created empty, so stockpiles
        // restored from a save survive injection.
        if (outputStockpiles == null)
        {
            outputStockpiles = new StockpileCollection();
        }
        if (inputStockpiles == null)
        {
            inputStockpiles = new StockpileCollection();
        }
        objectFactory = injectionFastPath.objectFactory;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        transportJobFactory = injectionFastPath.transportJobFactory;
    }

    public Transform GetTransform()
    {
        // Unity's null check returns null for a destroyed component instead of touching its
        // transform.
        return this != null ? transform : null;
    }

    public StockpileCollection OutputStockpiles => outputStockpiles;
    public StockpileCollection InputStockpiles => inputStockpiles;
    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {
    }

    public IEnumerable<ObjectType> DeliveringTypes()
    {
        return new List<ObjectType>();
    }

    [CanBeNull]
    private Recipe GetRecipe([NotNull] ObjectType _type)
    {
        // The list is rebuilt on every call from all workshop recipes, with the manual info
        // preferred per type; the first recipe producing the type wins.
        var list = objectTypeRepo.All.Select(e => (AbstractWorkshopInfo)e.manualWorkshopInfo ?? (AbstractWorkshopInfo)e.automaticWorkshopInfo).Where(e => e != null).SelectMany(e => e.recipes).ToList();
        var recipe = list.FirstOrDefault(e => e != null && e.outputs.Contains(_type));
        return recipe;
    }

    public (GameObject, Recipe) GetItemToRecycle()
    {
        var items = inputStockpiles.AllItems();
        foreach (GameObject item in items)
        {
            var type = item.GetObjectType();
            var recipe = GetRecipe(type);
            // Recipes without inputs are skipped, because recycling them would produce nothing.
            if (recipe != null && recipe.inputs.Any())
            {
                return (item, recipe);
            }
            
        }

        // (null, null) means nothing recyclable was found, including when the input stockpiles are
        // empty.
        return (null, null);
    }

    [CanBeNull]
    public Actions.Task ExecuteRecycling([NotNull] GameObject item, [NotNull] List<Tile> tiles, [NotNull] ActorCC actor)
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }
        if (gameObject == null)
        {
            throw new NullReferenceException("gameObject");
        }
        
        var type = item.GetObjectType();
        
        // The recipe is resolved again here, so an item whose type no recipe produces throws
        // ArgumentException.
        var recipe = GetRecipe(type);
        if (recipe == null)
        {
            throw new ArgumentException("recipe");
        }

       
        var created = new List<GameObject>();
        // One object is spawned per entry, so an input listed twice is spawned twice; each is
        // created from the workshop's own game object.
        foreach (ObjectType objectType in recipe.inputs)
        {
            GameObject gameObject1 = objectFactory.Create(objectType, gameObject);
            created.Add(gameObject1);
        }

        // The item is destroyed only after all its replacements have been created.
        objectDestroyer.Destroy(item, true);

        var carryCc = actor.GetComponent<CarryCC>();
        if (carryCc == null)
        {
            throw new NullReferenceException("carryCc");
        }
        
        // The actor carries the first spawned object, while the returned task moves every spawned
        // object to the given tiles.
        carryCc.Pickup(created.First());
        return transportJobFactory.Create(tiles, created, null);
    }
    
    

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _outputstockpiles = JsonUtility.ToJson(outputStockpiles);
        _inputstockpiles = JsonUtility.ToJson(inputStockpiles);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        // A null or empty string leaves the current collection in place.
        if (!string.IsNullOrEmpty(_outputstockpiles))
        {
            outputStockpiles = JsonUtility.FromJson<StockpileCollection>(_outputstockpiles).NN("outputstockpiles");
        }
        if (!string.IsNullOrEmpty(_inputstockpiles))
        {
            inputStockpiles = JsonUtility.FromJson<StockpileCollection>(_inputstockpiles).NN("inputstockpiles");
        }
    }
}
