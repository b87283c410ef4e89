/*
 * Loads every ScenarioInfoCollection through AssetLoader at construction and indexes them by name.
 * Get returns a named collection's ScenarioInfo, and GetTutorials lists the tutorial scenarios.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ScenarioRepo
{
    [NotNull] public readonly Dictionary<string, ScenarioInfoCollection> Scenarios = new Dictionary<string, ScenarioInfoCollection>();

    [Inject]
    ScenarioRepo([NotNull] AssetLoader assetLoader)
    {
        assetLoader.LoadAll<ScenarioInfoCollection>(Add);
    }

    public void Add([NotNull] ScenarioInfoCollection mi)
    {
        // Dictionary.Add throws on a duplicate name, so two collections cannot share one.
        Scenarios.Add(mi.name, mi);
    }

    [NotNull]
    public ScenarioInfo Get([NotNull] string name)
    {
        // Single throws when no collection has this name.
        var sic = Scenarios.Values.Single(s => s != null && s.name == name);
        if (sic == null)
        {
            throw new System.NullReferenceException("sic for " + name);
        }

        ScenarioInfo? si = sic.CI<ScenarioInfo>();
        if (si == null)
        {
            throw new System.NullReferenceException("si for " + name);
        }

        return si;
    }

    [NotNull]
    [Pure]
    public IEnumerable<ScenarioInfo> GetTutorials()
    {
        // Tutorials are sorted by Number ascending.
        return Scenarios.Values.Where(e => e != null).Select(e => e.CI<ScenarioInfo>()).Where(e => e != null && e.Tutorial).OrderBy(e=>e.Number);
    }
}
