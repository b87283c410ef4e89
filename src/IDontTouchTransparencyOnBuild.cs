/// <summary>
/// Marks a building whose transparency the construction job leaves alone while it is built.
/// </summary>
public interface IDontTouchTransparencyOnBuild
{
}
