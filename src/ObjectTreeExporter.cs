/*
 * Writes one Graphviz DOT graph per tier, for tiers 1 to 3, showing how object types are mined,
 * built and produced. Each Export(tier) starts from a header that declares the tier clusters.
 * ObjectTreeExporterUtil then appends the edges and collects the names and builders of the types
 * involved. Finally one node per type is appended, nested in its tier cluster and, where
 * applicable, in workshop and builder clusters. A graph file written less than a day ago is left
 * as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Zenject;

public class ObjectTreeExporter
{
    [JetBrains.Annotations.NotNull, Inject]
    private PathLibrary pathLibrary;

    [JetBrains.Annotations.NotNull, Inject]
    private ObjectTreeExporterUtil util;

    [JetBrains.Annotations.NotNull, Inject]
    private ObjectTypeRepo objectTypeRepo;

    [JetBrains.Annotations.NotNull, Inject]
    private LocalizationRepo localizationRepo;

    [JetBrains.Annotations.NotNull, Inject]
    private ProductionResolver productionResolver;

    /// <summary>
    /// Font size used for both the nodes and the cluster labels in the header.
    /// </summary>
    private const int fontsize = 18;

    public void Export()
    {
        for (var i = 1;
             i <= 3;
             i++)
            {
                Export(i);
            }
    }

    public void Export(int tier)
    {
        Directory.CreateDirectory(pathLibrary.Directory);
        var filename = pathLibrary.GraphFile + tier + ".di";

        // Example: a file written 23 hours ago is kept; one written 25 hours ago is regenerated.
        if (File.Exists(filename)
            && File.GetLastWriteTimeUtc(filename) > DateTime.UtcNow - TimeSpan.FromDays(1))
        {
            Debug.Log("Skipping object tree generation: " + filename);
            return;
        }

        var ret = GenerateHeader();

        var usedObjectTypes = new List<string>();
        var builtIn = new Dictionary<string, string>();
        // The text is passed by ref because strings are immutable; each helper appends edges and
        // rebinds it.
        util.AddMineableObjects(ref ret, ref usedObjectTypes, tier);
        util.AddConstructionRecipies(ref ret, ref usedObjectTypes, tier);
        util.AddWorkshopRecipies(ref ret, ref usedObjectTypes, ref builtIn, tier);

        if (usedObjectTypes == null)
        {
            throw new NullReferenceException(nameof(usedObjectTypes));
        }

        if (builtIn == null)
        {
            throw new NullReferenceException(nameof(builtIn));
        }

        AddObjectNodes(ref ret, usedObjectTypes, builtIn);

        ret += GenerateFooter();
        File.WriteAllText(filename, ret);
    }

    private string GenerateHeader()
    {
        var ret = @"digraph g { 
graph[bgcolor=""#FFFFFFFF"", concentrate=true, nodesep=0.1, ranksep=0]
edge[color=""#44444444""]
node [shape=box, style=""filled"", fillcolor=""#EEEEEE"", color=""#44444444"", fontcolor=""#000000"", fontname=""Liberation Sans"", fontsize=""" + fontsize + @"""]
";

        // Declares clusters for tiers 0 to 4. Graphviz treats a later subgraph with the same name
        // as the same cluster, so nodes added in AddObjectNodes land in these labelled boxes.
        for (var i = 0;
             i <= 4;
             i++)
            ret += @"subgraph cluster_" + i + @" {
style=filled;
fillcolor=""#EEEEEE"";
color=lightgray;
label = """ + "Tier " + i + @""";
fontcolor=""#444444"";
fontname=""Liberation Sans"";
fontsize=""" + fontsize + @""";
}
";


        return ret;
    }

    private string GenerateFooter()
    {
        return "}\n";
    }

    private void AddObjectNodes(ref string ret, [JetBrains.Annotations.NotNull] List<string> usedObjectTypes, [JetBrains.Annotations.NotNull] Dictionary<string, string> builtIn)
    {
        // Names repeat in the list, so they are deduplicated and sorted to give one node per type
        // in a stable order.
        foreach (var name in usedObjectTypes.Distinct().OrderBy(t => t))
        {
            try
            {
                var fillcolor = new Color(0.75f, 0.75f, 0.75f);

                ObjectType type = null;

                // Lookups use the lower-case name; a type not in the repo is logged and gets no
                // node.
                if (!objectTypeRepo.objecttypes.ContainsKey(name.ToLower()))
                {
                    Debug.LogError("type not found for " + name);
                    continue;
                }

                type = objectTypeRepo.Get(name.ToLower());

                // Tier 0 is only logged; the node still goes into the Tier 0 cluster.
                if (type.baseInfo.Tier == 0)
                {
                    Debug.LogError("No tier specified for type " + type.name);
                }

                ret += "subgraph cluster_" + type.baseInfo.Tier + " {\n";


                // True when the type has a manual or automatic workshop info that does not inherit
                // recipes; such a workshop gets its own cluster around its node.
                var producedInEnclosedWorkshop = (type.manualWorkshopInfo != null && string.IsNullOrEmpty(type.manualWorkshopInfo.InheritRecipiesFrom))
                                                 || (type.automaticWorkshopInfo != null && string.IsNullOrEmpty(type.automaticWorkshopInfo.InheritRecipiesFrom));

                if (producedInEnclosedWorkshop)
                {
                    ret += "subgraph cluster_" + type.name + " {\nlabel=\"\"\n";
                }

                // builtIn maps an output to the first non-inheriting workshop that produces it, so
                // the output is grouped in a cluster named after that workshop.
                var hasBuilder = builtIn.ContainsKey(name);
                if (hasBuilder)
                {
                    ret += "subgraph cluster_" + builtIn[name] + " {\n";
                }

                // Falls back to the name prefixed with a question mark when no English entry
                // exists.
                var label = localizationRepo.allDicts["English"].NN().SafeGetByKey("ObjectType." + name) ?? "?" + name;

                var cost = 0;

                cost = productionResolver.RequiredToProduceInclWorkshop(objectTypeRepo.Get(name), new List<ObjectType>(), 3);

                // The amount is shown only when it is above 1: a cost of 4 adds " 4" to the label,
                // while a cost of 1 or 0 adds nothing.
                var amount = cost > 1 ? $" {cost}" : "";

                // The fixed gray of 0.75 per channel becomes fillcolor #BFBFBF.
                ret
                    += name + " [label=\"" + label + amount + "\""
                       + "  shape=\"record\" fillcolor=\"#" + ColorUtility.ToHtmlStringRGB(fillcolor) + "\"" + " ]\n";


                // Braces close in the reverse order of the openings above: builder, then workshop,
                // then tier.
                if (hasBuilder)
                {
                    ret += "}\n";
                }

                if (producedInEnclosedWorkshop)
                {
                    ret += "}\n";
                }

                // end of tier
                ret += "}\n";

            }
            catch (Exception e)
            {
                // Any failure aborts the export, with the type name added for context.
                throw new Exception("Cannot export type " + name, e);
            }
        }
    }
}
