/// <summary>
/// Hopper type that DepotHopperCollection files as an entry hopper.
/// </summary>
public class EntryHopperCC : AbstractHopper
{
}
