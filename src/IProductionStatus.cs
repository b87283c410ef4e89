using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Reports the current recipe and how far it has progressed, for display in status views.
/// </summary>
public interface IProductionStatus : IWarningFlagTarget
{
    /// <summary>
    /// Return the current recipe. Null if none processed
    /// </summary>
    [CanBeNull]
    Recipe CurrentRecipe();

    /// <summary>
    ///  Returns the current completion of the recipe. 0 = Started, 1 = finished.
    /// </summary>
    float CurrentCompletion();
}
