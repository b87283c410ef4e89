/// <summary>
/// Contract for reading and setting an integer priority.
/// </summary>
public interface IPriorityOwner
{
    int GetPriority();
    void SetPriority(int val);
}
