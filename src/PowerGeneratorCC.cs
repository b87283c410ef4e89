/*
 * A building component for a power generator that advances the AnimationCC found on its object at
 * Start by one frame on each generate tick.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable once CheckNamespace
[Serializable]
public class PowerGeneratorCC : BuildingCC<PowerGeneratorInfo>, IDeconstructable
{
    [CanBeNull]private AnimationCC animationController;
    private void Start()
    {
        animationController = GetComponent<AnimationCC>();
    }

    public void GenerateTick()
    {
        if (animationController != null)
        {
            animationController.SetToNextFrame();
        }
    }
}
