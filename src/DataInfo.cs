/*
 * A data container whose behaviour all comes from InfoCollection.
 */
using JetBrains.Annotations;

public class DataInfo : InfoCollection
{
    public DataInfo([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
    {
    }
}
