using JetBrains.Annotations;

/// <summary>
/// Scenario configuration file.
/// <p/>
/// Scenarios are made up of an unlimited, but arbitrary number of <see cref="ScenarioInfo"/> child components.
/// </summary>
public class ScenarioInfoCollection : InfoCollection
{
    /// <summary>
    /// Constructor
    /// </summary>
    public ScenarioInfoCollection([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
    {
    }

}
