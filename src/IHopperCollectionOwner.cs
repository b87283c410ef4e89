/*
 * Owner that registers and unregisters non-null hoppers.
 */
using JetBrains.Annotations;

public interface IHopperCollectionOwner
{
    void RegisterHopper([NotNull] AbstractHopper hopper);
    void UnregisterHopper([NotNull] AbstractHopper hopper);
}
