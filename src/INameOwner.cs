/*
 * Named object whose non-null name can be read and replaced.
 */
using JetBrains.Annotations;

public interface INameOwner
{
    [NotNull]
    string GetName();

    void UpdateName([NotNull] string newName);
}
