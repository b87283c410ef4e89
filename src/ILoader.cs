/*
 * Loading step with a priority, a phase name, a loaded flag and an enumerator that runs it.
 */
using System.Collections;

public interface ILoader
{
    int Priority();
    IEnumerator Execute();
    string PhaseName();
    bool IsLoaded();
}
