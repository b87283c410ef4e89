/*
 * Builds ScenarioInfo modifier lists, either from a comma-separated string or by random choice
 * from MapModifierRepo. CreateRandom starts with SpawnSettlers and adds one random modifier per
 * mandatory group plus up to three optional ones. It then swaps whole categories, matched by name
 * prefix, for any modifiers the caller supplied. Terrain names are appended last.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class ScenarioCreator
{
    [NotNull] [Inject] MapModifierRepo mapModifierRepo;

    [NotNull]
    public ScenarioInfo CreateFromModifierString([NotNull] string modifiers)
    {
        // Each comma-separated piece becomes one modifier.
        return new ScenarioInfo {Modifiers = modifiers.CommaSplit()};
    }

    [NotNull]
    public ScenarioInfo CreateRandom([NotNull] string[] terrain, [NotNull] string sizemodifier,
        [CanBeNull] string terrainshape = null, [CanBeNull] string spawnmodifier = null,
        [CanBeNull] string enemymodifier = null, [CanBeNull] string mapgoalmodifier = null)
    {
        var usedgroups = new List<string>();
        var modifiers = new List<string>();
        modifiers.Add("SpawnSettlers");
        AddRandomMandatoryModifiers(modifiers);
        AddRandomOptionalModifiers(usedgroups, modifiers);

        // The map size is always replaced by the caller's. The later categories are replaced only
        // when their argument is non-null; otherwise the random pick stays.
        modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("MapSize")).ToList());
        modifiers.Add(sizemodifier);

        if (terrainshape != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("TerrainShape")).ToList());
            modifiers.Add(terrainshape);
        }

        if (spawnmodifier != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("Resources")).ToList());
            modifiers.Add(spawnmodifier);
        }

        if (enemymodifier != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("SpawnEnemyCamps")).ToList());
            modifiers.Add(enemymodifier);
        }

        if (mapgoalmodifier != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("MapGoal")).ToList());
            modifiers.Add(mapgoalmodifier);
        }

        // Terrain entries come after all replacements, so no prefix removal above can drop them.
        modifiers.AddRange(terrain);

        return new ScenarioInfo()
        {
            Modifiers = modifiers.ToArray()
        };
    }

    void AddRandomOptionalModifiers([NotNull] List<string> usedgroups, [NotNull] List<string> modifiers)
    {
        // Three attempts, each adding at most one modifier, give zero to three optional modifiers.
        for (int i = 0; i < 3; i++)
        {
            // Candidates must spawn on random maps, have no group or a group not yet used, and not
            // already be in the list. A null group never blocks another pick.
            MapModifierInfo modifier = mapModifierRepo.GetNonMandatoryModifiers().Where(m => m != null &&
                    m.CI<ModifierInfo>()
                    .NN("?").SpawnOnRandomMaps)
                .Where(m1 => m1.CI<ModifierInfo>()
                                 .NN("?").Group == null ||
                             usedgroups.None(m2 => m1.CI<ModifierInfo>()
                                 .NN("?").Group == m2))
                .Where(m1 => modifiers.None(m2 => m1.name == m2)).RandomOrDefault();
            if (modifier != null)
            {
                usedgroups.Add(modifier.CI<ModifierInfo>()
                    .NN("?").Group);
                modifiers.Add(modifier.name);
            }
        }
    }

    void AddRandomMandatoryModifiers([NotNull] List<string> modifiers)
    {
        foreach (string mg in mapModifierRepo.GetMandatoryGroups())
        {
            var terrainFlavourModifiers = mapModifierRepo.Modifiers.Values
                .Where(m => m != null && m.CI<ModifierInfo>()
                    .NN("?").SpawnOnRandomMaps && m.CI<ModifierInfo>()
                    .NN("?").Group == mg);
            // For each mandatory group, one random modifier among those in that group that spawn
            // on random maps; a group with no candidate adds nothing.
            var modifier = (terrainFlavourModifiers as MapModifierInfo[] ?? terrainFlavourModifiers.ToArray()).RandomOrDefault();
            if (modifier != null)
            {
                modifiers.Add(modifier.name);
            }
        }
    }
}
