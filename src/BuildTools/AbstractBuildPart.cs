namespace BuildTools
{
    /// <summary>
    /// Each build part reports its tile and a high flag.
    /// </summary>
    public abstract class AbstractBuildPart
    {
        public abstract Tile GetTile();

        public abstract bool GetHigh();
    }
}
