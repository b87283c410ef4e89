/// <summary>
/// Building contract that reports its object type and accepts a faction assignment.
/// </summary>
public interface IBuilding
{

    ObjectType GetObjectType();

    void SetFaction(Faction faction);

}
