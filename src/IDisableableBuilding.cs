/// <summary>
/// Building that toggles between enabled and disabled and reports its current state.
/// </summary>
public interface IDisableableBuilding
{
    void ToggleBuildingEnabled();

    bool IsBuildingEnabled();
}
