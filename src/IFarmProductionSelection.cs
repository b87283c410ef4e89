/*
 * Farm product selection that lists possible ObjectTypes, checks whether each is active or
 * buildable, and toggles them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public interface IFarmProductionSelection
{
    [NotNull]
    [Pure]
    IEnumerable<ObjectType> GetPossibleProducts();

    bool IsProductActive(ObjectType o);
    bool IsProductBuildable(ObjectType o);

    void ToggleProduct(ObjectType o);
}
