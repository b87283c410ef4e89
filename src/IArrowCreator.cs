/// <summary>
/// Implemented by objects that add their arrows to an ArrowManager.
/// </summary>
public interface IArrowCreator
{
    /// <summary>
    /// Inside it: fetch the ArrowManager by transform query, and add the required arrows to it
    /// </summary>
    /// <param name="am">The ArrowManager that has to be filled.</param>
    void OnCreateArrows(ArrowManager am);
}
