/*
 * Defines a campaign loadout data component and a singleton repo that filters loadouts once, in
 * its constructor. A first pass over all non-null data containers finds the highest Priority. A
 * second pass keeps only loadouts with exactly that priority, so a higher-priority loadout hides
 * every lower one.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

[DocumentationAttribute("Possible loadout for the campaign.", DocumentationAttribute.EInfoType.Data)]
public class CampaignLoadoutInfo : ComponentInfo {
    [DocumentationAttribute("Things to spawn (e.g. 3*SettlerFemale,3*SettlerMale,4*Pig).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Content;
    
    [DocumentationAttribute("Priority of this loadout. Only loadouts with the highest priority number will be shown. Use this to replace vanilla loadouts.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Priority;
}

[Bind(Bind.From.New, Bind.As.Single, true)]
public class CampaignLoadoutRepo {
    [NotNull]
    public readonly CampaignLoadoutInfo[] Loadouts;

    [Inject]
    CampaignLoadoutRepo([NotNull] DataRepo dataRepo) {
        {
            // The search starts at 0, so negative priorities never raise it. If every loadout is
            // negative, none equals 0 and Loadouts ends empty. With priorities 0, 0 and 5, the
            // result is 5 and one loadout is kept.
            int highestPriority = 0;
            foreach (var c in dataRepo.DataContainers) {
                if (c == null) {
                    continue;
                }

                foreach (var cli in c.CIs<CampaignLoadoutInfo>()) {
                    if (cli.Priority > highestPriority) {
                        highestPriority = cli.Priority;
                    }
                }
            }

            Debug.Log($"highestPriority = {highestPriority}");

            // This is an equality test, not a minimum. Two loadouts sharing the top priority are
            // both kept.
            Loadouts = dataRepo.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<CampaignLoadoutInfo>()).Where(dci
                => dci.Priority == highestPriority).ToArray();
        }
        
        Debug.Log($"Loadouts.Count = {Loadouts.Count()}");
    }
}
