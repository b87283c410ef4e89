/*
 * Copies an actor's type name, given name, model variation, work levels and preferences into
 * serializable strings. Create reads them from an ActorCC, and Apply writes the name, variation,
 * levels and preferences back onto an actor GameObject.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class SerializableActorData
{
    public string type;
    public string name;
    public string levels;
    public string preferences;
    /// <summary>
    /// -1 means no variation, and Apply then keeps the current model.
    /// </summary>
    public int variation = -1;

    public static SerializableActorData Create([NotNull] ActorCC actor)
    {
        if (actor == null)
        {
            throw new ArgumentNullException(nameof(actor));
        }

        var meta = actor.Meta();
        return new()
        {
            type = meta.type.name,
            variation = meta.prefabNum,
            name = meta.givenname,
            levels = JsonUtility.ToJson(actor.workSystem.levels),
            preferences = JsonUtility.ToJson(actor.workSystem.preference)
        };
    }

    public void Apply([NotNull] GameObject actor)
    {
        if (actor == null)
        {
            throw new ArgumentNullException(nameof(actor));
        }

        var meta = actor.Meta();
        var actorCC = actor.GetComponentNotNull<ActorCC>();
        // A null or empty name leaves the existing given name unchanged.
        if (!string.IsNullOrEmpty(name))
        {
            meta.givenname = name;
        }

        if (variation != -1)
        {
            // Uses the last prefab returned for the variation as the voxel template.
            var voxTemplate = actorCC.modelInfo.GetPrefabs(variation).Last().NN("?");
            meta.prefabNum = variation;
            actorCC.voxelModel.Apply(voxTemplate, actorCC.modelInfo.MaterialID);
        }

        // Both strings are required. FromJsonOverwrite fills the existing objects in place rather
        // than replacing them.
        if (levels != null && preferences != null)
        {
            JsonUtility.FromJsonOverwrite(levels, actorCC.workSystem.levels);
            JsonUtility.FromJsonOverwrite(preferences, actorCC.workSystem.preference);
        }
    }
}
