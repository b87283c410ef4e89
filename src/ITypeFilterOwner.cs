/*
 * Owns a non-null type filter, gives filter text per type, and switches requesting from the
 * logistics system on or off.
 */
using JetBrains.Annotations;

public interface ITypeFilterOwner
{
    [NotNull]
    ObjectTypeFilter GetTypeFilter();

    string GetTypeFilterText(ObjectType type);

    bool CanRequestFromLogisticsSystem();

    bool RequestingFromLogisticsSystem();

    void ToggleRequestingFromLogisticsSystem();
}
