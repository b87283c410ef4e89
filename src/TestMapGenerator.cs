/// <summary>
/// Map generator that returns "Floor_Grass" for every cell coordinate.
/// </summary>
public class TestMapGenerator : AbstractMapGenerator {
    public override string GetTerrainType(int x, int y) {
        return "Floor_Grass";
    }
}
