/// <summary>
/// Plain value record that pairs a from and a to TileInfo with an ObjectType.
/// </summary>
public struct OverhangInfo
{
    public TileInfo from;
    public TileInfo to;
    public ObjectType type;
}
