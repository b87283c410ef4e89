/*
 * Saves objective groups, their objectives and the unlocked buttons, and restores them on load.
 * Serialize flattens the groups into one list of group infos and one list of all their objective
 * infos. Deserialize passes both lists to the watchdog to recreate them, then re-enables each
 * unlocked button when the optional highlighter is bound.
 */
using System;
using System.Linq;
using Zenject;
using System.Collections.Generic;
using System.Collections;
using JetBrains.Annotations;

[Serializable]
public class SerializedObjectives {

    [InjectOptional]
    private WelmeraButtonLockerHighlighter lockerHighlighter;

    [Inject, NotNull]
    private ObjectiveWatchdog watchdog;
    
    public List<ObjectiveGroupInfo> objectiveGroupInfos;
    public List<ObjectiveInfo> objectiveInfos;

    public List<string> unlockedButtons;

    [NotNull]
    public SerializedObjectives Serialize(){

        this.objectiveGroupInfos = watchdog.objectiveGroups.Where(e=>e!=null).Select(og=>og.info).ToList();
        // Null groups and null objectives are both filtered out, so objectiveInfos holds the infos
        // of every remaining objective across all groups.
        this.objectiveInfos =  watchdog.objectiveGroups.Where(e=>e!=null).SelectMany(og=>og.objectives).Where(e=>e!=null).Select(o=>o.info).ToList();

        this.unlockedButtons = watchdog.UnlockedButtons;
        
        return this;
    }

    [NotNull]
    public IEnumerator Deserialize(){
        this.Inject();
        
        // Groups and objectives are rebuilt only when both lists are present; if either is
        // missing, nothing is recreated.
        if(objectiveInfos!=null && objectiveGroupInfos != null){
            watchdog.InstantiateGroupsAndObjectives(objectiveGroupInfos,objectiveInfos,false);            
        }
        
        if(unlockedButtons!=null && lockerHighlighter != null){
            foreach(var locker in unlockedButtons){
                lockerHighlighter.SetButtonEnabled(locker, true);
            }
        }

        yield return null;
    }
}
