/// <summary>
/// Marks a building that works without a road connection, e.g. a train or zeppelin station.
/// </summary>
public interface INeedsNoRoadConnection
{
}
