/*
 * Deconstruction contract that exposes an optional target object and starts deconstruction.
 */
using JetBrains.Annotations;
using UnityEngine;

public interface IDeconstructable
{
    [CanBeNull]
    GameObject DeconstuctableObject();

    void BeginDeconstruction();
}
