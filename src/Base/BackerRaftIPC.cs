/*
 * Shows two 60-unit-high labels for a selected raft: the localized description of its object type,
 * and an info text. Both are re-read when the panel gets a new selection.
 */
namespace Base {
using System;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Assertions;
using JetBrains.Annotations;
using Cinemachine;
using Object = UnityEngine.Object;

public class BackerRaftIPC : AbstractIPC {
    [CanBeNull]
    public BackerRaftCC selectedObject;

    public override void Initialize(object? o) {
        selectedObject = o as BackerRaftCC;
            
    }


    [CanBeNull]
    private string Desc() {
        // The null-conditional chain returns null when the object type or the description is
        // missing.
        return selectedObject.Real()?.GetObjectType()?.localizedDesc;
    }
    [NotNull]
    private string MoreInfo() {
        if (selectedObject != null) {
            // The literal placeholder is passed as the format argument of the localized text.
            return localization.Get("Text.BackerRaft.Desc", "[your name here]");
        }
        return "";
    }

    public override void UpdateUI() {
        uiRepo.Label(gameObject).UIText(Desc, typeof(Signal.InfoPanelNewSelection))
            .UIOverrideHeight(60);
        uiRepo.Label(gameObject).UIText(MoreInfo, typeof(Signal.InfoPanelNewSelection))
            .UIOverrideHeight(60);
        
    }
}
}
