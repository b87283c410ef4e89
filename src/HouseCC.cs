/*
 * Defines house data (quality, capacity, allowed occupants, entrance offset) and the controller
 * for a built house. HouseCC keeps an inhabitant list linked both ways through ActorCC.house.
 * Adding or removing fires HouseInhabitantsChanged and rechecks the smoke: child particle systems
 * play while anyone lives there and stop emitting when empty. Update drops destroyed inhabitants,
 * and inhabitants are saved as strings and restored in the delayed deserialization pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;

[Serializable]
[Documentation(@"A house where colonists or animals live in.", DocumentationAttribute.EInfoType.Building)]
public class HouseInfo : BuildingInfo
{
    [Documentation(@"Quality of the housing provided (smaller 3=low, higher or equal 3=high).", DocumentationAttribute.EInfoType.Unspecified)]
    public int HousingQuality = 1;
    [Documentation(@"How many actors can live here.", DocumentationAttribute.EInfoType.Unspecified)]
    public int HousingCapacity;
    [Documentation(@"Allow colonists to use this house.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AllowColonists = true;
    [Documentation(@"Sleeping here makes the actor disappear (to make it look like it entered this house).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DisappearWhileSleeping;
    [Documentation(@"Allow animals to use this house.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AllowAnimals;
    [Documentation(@"Relative point at which colonists enter the house.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 Entrance = Vector3.zero;

    public override Type InstantiationType => typeof(HouseCC);
}

[Serializable]
public class HouseCC : BuildingCC<HouseInfo>, IDeconstructable
{
    [NotNull]
    public readonly List<ActorCC> inhabitants = new List<ActorCC>();

    private ParticleSystem[] particleeffects;
    
    private void Start()
    {
        CheckSmoke();
    }

    /// <summary>
    /// True while inhabitants are fewer than HousingCapacity. With 2 inhabitants and capacity 3 it
    /// is true. A capacity of 0 never reports free.
    /// </summary>
    public static bool Free([NotNull] HouseCC house)
    {
        if (house == null)
            throw new ArgumentNullException(nameof(house));
        return house.inhabitants.Count < house.type.HousingCapacity;
    }

    public void AddInhabitant([NotNull] ActorCC a)
    {
        if (a == null)
            throw new ArgumentNullException(nameof(a));

        // An actor already housed anywhere is ignored, so it must be removed from its old house
        // first.
        if (a.house != null || inhabitants.Contains(a))
            return;
        
        a.house = this;
        inhabitants.Add(a);
        signalBus.Fire<HouseInhabitantsChanged>();
        CheckSmoke();
    }

    public void RemoveInhabitant([NotNull] ActorCC a)
    {
        if (a == null)
            throw new ArgumentNullException(nameof(a));
        // a.house is cleared even if the actor was not in this house.
        a.house = null;
        inhabitants.Remove(a);
        signalBus.Fire<HouseInhabitantsChanged>();
        CheckSmoke();
    }

    public Vector3 Entrance()
    {
        // The entrance offset is rotated with the building. For example, offset (0,0,1) on a
        // building turned 90° about Y gives position + (1,0,0). A destroyed house returns
        // Vector3.zero.
        return this != null && transform != null ? transform.position + transform.rotation * type.Entrance : Vector3.zero;
    }
    
    private void CheckSmoke()
    {
        // Particle systems are collected once and cached for later calls.
        if (particleeffects == null)
            particleeffects = gameObject.GetComponentsInChildren<ParticleSystem>();

        if (particleeffects != null)
            foreach (var effect in particleeffects)
                if (inhabitants != null && inhabitants.Any()) 
                    effect.Play();
                else effect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }
    
    /// <summary>
    /// Removes entries whose actors were destroyed, using Unity's null comparison.
    /// </summary>
    private void Update()
    {
        for (var i = 0; i < inhabitants.Count; i++)
            if (inhabitants[i] == null)
                inhabitants.RemoveAt(i);
    }

    [SerializeField]
    private List<string> _inhabitants;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourListToString(inhabitants, ref _inhabitants);
    }

    /// <summary>
    /// Inhabitants are resolved in the delayed pass, then the smoke is refreshed to match the
    /// restored list.
    /// </summary>
    public override void OnDelayedDeserialize()
    {
        SerializationUtil.StringToMonoBehaviourList(_inhabitants, inhabitants);
        CheckSmoke();
    }
}
