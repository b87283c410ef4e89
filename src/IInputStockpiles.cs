/*
 * Supplies a non-null input stockpile collection, a center position and an optional transform.
 */
using JetBrains.Annotations;
using UnityEngine;

public interface IInputStockpiles
{
    [NotNull] StockpileCollection InputStockpiles { get; }
    Vector3 GetCenter();
    [CanBeNull] Transform GetTransform();
}
