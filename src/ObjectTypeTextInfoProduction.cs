/*
 * Builds localized tooltip lines that describe how an object type fits into production: which
 * workshops make it and how long that takes, what it is made from, which workshops process it,
 * what it helps produce, and which buildings need it for construction. AddTexts is the entry
 * point. Every query scans objectTypeRepo.All, skips types marked InvisibleToUser, and reads their
 * workshop or building recipes, so the results follow the repo's contents at the time of each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ObjectTypeTextInfoProduction {
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private Localization localization;

    public void AddTexts([NotNull] List<string> TooltipTexts, [NotNull] ObjectType _type) {
        // Only _type is null-checked here; the list is not checked and would fail at the first
        // section added.
        AddProductionText(TooltipTexts, _type ?? throw new ArgumentNullException(nameof(_type)));
    }

    private void AddProductionText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type) {
        // Each section is added only when its query finds something, so an item that no visible
        // workshop makes or uses gets no lines from this method.
        if (usedOut(type).Any()) {
            TooltipTexts.Add(localization.Get("UI.ProducedIn") + ":<br>" +
                             usedOut(type).Select(r => "  #" + r.name + "# " + r.localizedName).Distinct()
                                 .Cat("\n"));
            try {
                // Takes the first visible workshop with a recipe that outputs the type, and uses
                // the build time of its first such recipe; e.g. recipes X=>Y (5) and Z=>Y (8) in
                // one workshop give 5. The earlier Where guarantees that First finds a match, and
                // FirstOrDefault yields 0 when no workshop matches.
                int time =
                    objectTypeRepo.All
                        .Where(ot => !ot.InvisibleToUser)
                        .Where(wi => wi.abstractWorkshopInfo != null &&
                                     wi.abstractWorkshopInfo.recipes.Any(r =>
                                         r.outputs.Contains(type)))
                        .Select(wi => wi.abstractWorkshopInfo.recipes.First(r =>
                                                                                r.outputs.Contains(type))
                                          ?.buildtime ?? 0).FirstOrDefault();
                TooltipTexts.Add(localization.Get("UI.ProductionTime", time.ToString()));
            } catch (Exception e) {
                // Failures while computing the time are logged and swallowed, so the remaining
                // sections are still added.
                Debug.LogException(e);
            }
        }

        if (producedFromLocalized(type) != "")
            TooltipTexts.Add(localization.Get("UI.ProducedFrom") + ":<br>" +
                             producedFromLocalized(type));

        if (usedIn(type).Any())
            TooltipTexts.Add(localization.Get("UI.ProcessedIn") + ":<br>" +
                             usedIn(type).Select(r => "  #" + r.name + "# " + r.localizedName).Distinct()
                                 .Cat("\n"));

        if (usedToProduceLocalized(type) != "")
            TooltipTexts.Add(localization.Get("UI.UsedToProduce") + ":<br>" +
                             usedToProduceLocalized(type));

        if (usedToConstructLocalized(type) != "")
            TooltipTexts.Add(localization.Get("UI.UsedToConstruct") + ":<br>" +
                             usedToConstructLocalized(type));
    }
    
    
    
    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> ProducedFrom([NotNull] ObjectType type) {
        // Returns the inputs of every recipe that outputs the type, with no de-duplication, so an
        // input appears once per recipe that uses it; producedFromLocalized removes the repeats.
        return objectTypeRepo.All
            .Where(ot => !ot.InvisibleToUser)
            .Select(ot => ot.abstractWorkshopInfo)
            .Where(e => e != null)
            .SelectMany(wi => wi.recipes)
            .Where(e => e != null)
            .Where(r => r.outputs.Contains(type))
            .SelectMany(r => r.inputs);
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> usedIn([NotNull] ObjectType type) {
        // Yields the workshop types themselves, not their recipes: each visible type with at least
        // one recipe that consumes the type.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser)
            .Where(wi => wi.abstractWorkshopInfo != null &&
                         wi.abstractWorkshopInfo.recipes.Any(r =>
                                                                 r.inputs.Contains(type)))
            .Distinct();
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> usedOut([NotNull] ObjectType type) {
        // Same query as usedIn but matched on recipe outputs, giving the workshops that make the
        // type.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser)
            .Where(wi => wi.abstractWorkshopInfo != null &&
                         wi.abstractWorkshopInfo.recipes.Any(r =>
                                                                 r.outputs.Contains(type)))
            .Distinct();
    }
    
    [NotNull]
    private string producedFromLocalized([NotNull] ObjectType type) {
        return ProducedFrom(type).Where(e => e != null).Distinct()
            .Select(t => "  #" + t.name + "# " + t.localizedName)
            .Cat("\n");
    }

    [NotNull]
    private string usedToProduceLocalized([NotNull] ObjectType type) {
        // The same output can be paired with different build times, so a Distinct on the formatted
        // strings collapses pairs that UsedToProduce kept apart.
        return UsedToProduce(type)
            .Select(r => "  #" + r.Item1.name + "# " + r.Item1.localizedName).Distinct().Cat("\n");
    }

    [NotNull]
    private string usedToConstructLocalized([NotNull] ObjectType type) {
        return UsedToConstruct(type).Select(ri => "  #" + ri.name + "# " + ri.localizedName)
            .Cat("\n");
    }

    [NotNull]
    public IEnumerable<(ObjectType, int)> UsedToProduce([NotNull] ObjectType type) {
        // Zip with a repeated value pairs each output of a consuming recipe with that recipe's
        // build time; e.g. recipe Y=>A,B (4) gives (A,4),(B,4). Distinct drops only identical
        // pairs.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser)
            .Select(ot => ot.abstractWorkshopInfo)
            .Where(r => r != null)
            .SelectMany(wi => wi.recipes)
            .Where(r => r != null && r.inputs.Contains(type))
            .SelectMany(r => r.outputs.Zip(Enumerable.Repeat(r.buildtime, r.outputs.Length),
                                           (objectType, i) => (objectType, i))).Distinct();
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> UsedToConstruct([NotNull] ObjectType type) {
        // Building recipes list their ingredients by name, so the match is on type.name, and the
        // building's type is then looked up in the repo by the recipe's name.
        return objectTypeRepo.All
            .Where(ot => !ot.InvisibleToUser)
            .Select(ot => ot.buildingRecipeInfo)
            .Where(r => r != null && (r.Ingredients?.Contains(type.name) ?? false))
            .Select(r => r.name)
            .Select(objectTypeRepo.Get);
    }
}
