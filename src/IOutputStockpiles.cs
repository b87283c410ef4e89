/*
 * Exposes the output stockpiles and the ObjectTypes they deliver, propagates outputs to a given
 * good container, and reports a center and an optional transform.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public interface IOutputStockpiles
{
    [NotNull] StockpileCollection OutputStockpiles { get; }
    void PropagateToOutputs(IGoodContainer stockpileZoneCc);

    [NotNull]
    IEnumerable<ObjectType> DeliveringTypes();

    Vector3 GetCenter();

    [CanBeNull] Transform GetTransform();
}
