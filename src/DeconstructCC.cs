/*
 * Marks an object for deconstruction. Start adds it to the shared deconstruction list and parents
 * a "markMine" marker at the model's height above the object. Deconstruct rolls recoveryChance
 * once per recipe ingredient and spawns each recovered item on the nearest free tile, then removes
 * the marker. If the object has an IDeconstructable, it calls that component and removes only
 * itself; otherwise it destroys the whole object. OnDestroy also removes the marker and the list
 * entry.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class DeconstructCC : MonoBehaviour, ISerializeComponent, IDynamicRepo
{
    [Inject]
    [NotNull]
    private ObjectFactory objectFactory;
    [Inject]
    [NotNull]
    private ObjectDestroyer objectDestroyer;
    [Inject]
    [NotNull]
    private TileEnumerator tileEnumerator;
    [Inject]
    [NotNull]
    private RecipeUtil recipeUtil;
    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<DeconstructCC> deconstructionJobs;
    [NonSerialized]
    public GameObject mark;
    
    /// <summary>
    /// An ingredient is recovered when Random.value is below this. 0 recovers none; 0.5 recovers
    /// about half on average.
    /// </summary>
    public float recoveryChance = 1f;

    private void Start()
    {
        deconstructionJobs.Add(this);
        mark = objectFactory.Create("markMine");
        if (this != null && mark != null && mark.transform != null)
        {
            mark.transform.SetParent(transform, worldPositionStays: false);
            var info = gameObject.GetObjectType();
            // The marker sits in local space, so it follows the object and floats at its model
            // height.
            mark.transform.localPosition = info.modelInfo.Height * Vector3.up;
        }
    }

    public void OnDestroy()
    {
        if (mark != null)
        {
            objectDestroyer.Destroy(mark);
        }
    
        deconstructionJobs.Remove(this);
        Destroy(this);
    }

    public void Deconstruct([NotNull] ActorCC actor)
    {
        if (actor == null) 
            throw new ArgumentNullException(nameof(actor));
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        
        var recipe = ExtMetaGameObject.Meta(gameObject).type.recipeInfo;
        if (recipe != null)
        {
            foreach (var ingredient in recipeUtil.BuiltFrom(recipe))
            {
                if (UnityEngine.Random.value < recoveryChance)
                {
                    // The nearest tile is looked up for each ingredient. If none is found, that
                    // ingredient is not spawned.
                    var tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(gameObject);
                    if (tile != null)
                    {
                        objectFactory.Create(ingredient, tile);
                    }
                }
            }   
        }

        if (mark != null)
        {
            objectDestroyer.Destroy(mark);
        }

        var idc = gameObject.GetComponent<IDeconstructable>();
        if (idc != null)
        {
            idc.BeginDeconstruction();
            Destroy(this);
        }
        else
        {
            objectDestroyer.Destroy(gameObject);
        }
    }
}
