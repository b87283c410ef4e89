/*
 * Holds an actor type's data: speed, loot, names, needs, task groups, carry pose, and which items
 * it eats and drinks. InstantiationType makes objects of this type be built with ActorCC. Colonist
 * is derived: a type counts as one only when it is neither Animal nor Robot, and Animal defaults
 * to true.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable, Documentation("Behavior information for colonists, enemies and animals.", DocumentationAttribute.EInfoType.Actor)]
public class ActorInfo : ComponentInfo
{
    public bool Colonist => !Animal && !Robot;

    [Documentation("How long is the actor idle after movement. (e.g. spiders)")]
    public float WaitAfterMovement = 0.0f;

    [Documentation("Robots are not counted as idle colonists.")]
    public bool Robot = false;

    [Documentation("Deterministic loot to drop when killed.")]
    public string DeterministicLoot;

    [Documentation("How many pieces of loot when killed?")]
    public int RandomLootAmount = 0;

    [Documentation("Drink only a certain item (e.g. robots => oil barrel). Empty = all drinks."), CanBeNull]
    public string[] Drinks;

    [Documentation("Eats only a certain item (e.g. robots => oil barrel). Empty = all food."), CanBeNull]
    public string[] Eats;

    /// <summary>
    /// When the list is empty, the GameObject overloads return emptyIsYes. Otherwise the object
    /// type's name must exactly equal a listed entry, with case counting.
    /// </summary>
    public bool CanDrink([NotNull] GameObject go, bool emptyIsYes = true)
    {
        if (Drinks == null || Drinks.Length == 0)
        {
            return emptyIsYes;
        }

        return Drinks.Any(d => d != null && string.Equals(d, go.GetObjectType().name));
    }

    public bool CanEat([NotNull] GameObject go, bool emptyIsYes = true)
    {
        if (Eats == null || Eats.Length == 0)
        {
            return emptyIsYes;
        }

        return Eats.Any(d => d != null && string.Equals(d, go.GetObjectType().name));
    }

    public override Type InstantiationType => typeof(ActorCC);

    public bool CanEat([NotNull] ObjectType type)
    {
        // Unlike the GameObject overload, an empty list falls back to the type's IsFood flag
        // instead of a plain yes.
        if (Eats == null || Eats.Length == 0)
        {
            return type.IsFood;
        }

        return Eats.Any(d => d != null && string.Equals(d, type.name));
    }

    public bool CanDrink([NotNull] ObjectType type)
    {
        if (Drinks == null || Drinks.Length == 0)
        {
            return type.IsDrink; // Empty means: all drinks.
        }

        return Drinks.Any(d => d != null && string.Equals(d, type.name));
    }

    [NotNull]
    [Documentation("List of possible names. Use inheritsfrom:xxx to inherit names from another type (used for backer names).")]
    public string[] Names = new string[0];

    [Documentation("How much damage per punch does actor do when unarmed.")]
    public int UnarmedMeleeAttack = 5;

    [Documentation("Movement speed in tiles per second.")]
    public float Speed = 1;

    [Documentation("By which factor does mood affect movement speed?")]
    public float SpeedMoodFactor = 0.1f;

    [Documentation("Animals have less needs and inhabit barns instead of houses.")]
    public bool Animal = true;

    [Documentation("Gets better at what it does.")]
    public bool GainsExperience = true;

    [NotNull, Documentation("List of possible tasks (see DataInfo/TaskGroup).")]
    public string[] TaskGroups = new string[0];

    /// <summary>
    /// The default gives every actor five needs unless the type lists its own.
    /// </summary>
    [NotNull, Documentation("List of needs (see DataInfo/Needs).")]
    public string[] Needs = new string[] { "Food", "Drink", "Social", "Housing", "Sleep" };

    [Documentation("Relative position of carried items.")]
    public Vector3 CarryPosition = new Vector3(0, 0.5f, 0.45f);

    [Documentation("Relative rotation of carried items.")]
    public Vector3 CarryRotation = new Vector3(0, 0, 0);
}
