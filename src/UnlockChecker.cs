/*
 * Tracks which object types exist in the world and which have become buildable. Registering an
 * instance adds its type to the present set and reruns the unlock check. That check moves every
 * visible type with a recipe whose required types are all present into ConstructableObjectTypes.
 * Start runs the check once, so types with no requirements begin buildable. Newly buildable types
 * raise BuildableOptionsChanged and, once the world is finished, a message listing them.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Signal;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class UnlockChecker : MonoBehaviour {

    [NotNull]
    [JetBrains.Annotations.ItemNotNull]
    public readonly List<ObjectType> ConstructableObjectTypes = new List<ObjectType>();
    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private RecipeUtil recipeUtil;
    [Inject, NotNull] private SignalBus signalBus;

    [NotNull]
    readonly List<ObjectType> ObjectTypesPresentInWorld = new List<ObjectType>();

    [Inject(Optional = true)]
    [CanBeNull]
    private WorldController worldController;


    public Boolean ObjectTypePresent([CanBeNull] ObjectType type) {
        return ObjectTypesPresentInWorld.Contains(type);
    }

    public Boolean Buildable([NotNull] ObjectType type) {
        return ConstructableObjectTypes.Contains(type);
    }



    void Start() {
        CheckAndUnlockTypes();
    }

    /// <summary>
    /// Register an instantiated building.
    /// </summary>
    public void RegisterType([NotNull] GameObject __go) {
        if (__go == null)
            throw new ArgumentNullException(nameof(__go));

        ObjectType type = __go.GetObjectType();
        RegisterType(type, __go);
    }

    /// <summary>
    /// Register an instantiated building.
    /// </summary>
    public void RegisterType([NotNull] ObjectType __type, [NotNull] GameObject __go) {
        if (__type == null)
            throw new ArgumentNullException(nameof(__type));

        if (__go == null)
            throw new ArgumentNullException(nameof(__go));

        // Each type is registered once; later instances of the same type return here without
        // rerunning the check.
        if (ObjectTypesPresentInWorld.Contains(__type)) {
            return;
        }

        ObjectTypesPresentInWorld.Add(__type);
        List<ObjectType>? newlyConstructable = CheckAndUnlockTypes();

        if (newlyConstructable.Count > 0) {
            // The message is sent only when a WorldController is injected and reports IsFinished.
            // Each new type gets its own line, as #name# followed by its localized name.
            if (worldController != null && worldController.IsFinished)
                signalBus.Fire(new EventHappened(
                    localization.Get("Message.NewBuildOptions", __type.localizedName) + "\n" +
                    newlyConstructable.Where(e => e != null).Select(t=>"#"+t.name+"# "+t.localizedName)
                        .Cat("\n"), "Build", __go, place: TileManager.Get(in __go)));
            signalBus.Fire<BuildableOptionsChanged>();
        }
    }

    [NotNull]
    private List<ObjectType> CheckAndUnlockTypes() {

        var newlyConstructable = objectTypeRepo.All
            .Where(t => t.recipeInfo != null) // non-buildable things can't be built, duh
            .Where(t => !t.baseInfo.InvisibleToUser)
            .Where(t => !ConstructableObjectTypes.Contains(t)) // not yet buildable
            .Where(t => recipeUtil.BuiltFrom(t.recipeInfo.NN("?")).All(i => ObjectTypesPresentInWorld.Contains(i))) // all required things present
            .ToList();

        if (newlyConstructable.Count > 0) {
            // The build panel's categories are rebuilt only if a BuildPanel exists in the scene.
            UnityEngine.Object.FindObjectOfType<BuildPanel>()?.InitCategories();
        }

        // Types are added after the query has run, so a type unlocked here is excluded from later
        // checks by the not-yet-buildable filter.
        ConstructableObjectTypes.AddRange(newlyConstructable);

        return newlyConstructable;
    }

}
