/*
 * Lets the player choose which of five colour zones a selected actor is assigned to. Each button
 * toggles one colour index in the actor's colour restriction. The button is highlighted and active
 * while that colour is on, and refreshes on SettlerColorAssignmentChanged. The selected actor is
 * held in a static field shared by all instances, and Initialize fires that signal after setting
 * it.
 */
namespace Base {
using System;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;
using Object = UnityEngine.Object;

public class ColorZoneAssignmentIPC : AbstractIPC {
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private ObjectTypeRepo objectTypeRepo;
    [CanBeNull]
    private static ActorCC selectedActor;

    public override void Initialize(object? o) {
        selectedActor = o as ActorCC;
        signalBus.Fire<Signal.SettlerColorAssignmentChanged>();
    }
    private void ColorToggle(int i) {
        // Does nothing when no actor is selected.
        selectedActor.Real()?.colorRestriction.Toggle(i);
    }
    private bool ColorSelected(int i) {
        // Reports false when no actor is selected.
        return selectedActor.Real()?.colorRestriction.ColorIsActive(i) ?? false;
    }
    
    public override void UpdateUI() {
        PanelColors();
    }
    
    private void PanelColors() {
        uiRepo.Label(gameObject).UIText(localization.Get("UI.SelectAssignedZones"));
        GameObject grid = uiRepo.IconGridContainer(gameObject, 1, 6);
        const int entry = 5;
        for (int i = 0; i < entry; i++) {
            int _i = i; 
            // Button i uses the icon of the last prefab of the "bonfire" type's variation i, and
            // it throws if that prefab is null. The same index i is the colour index toggled and
            // tested.
            VoxTemplate variation = objectTypeRepo.Get("bonfire").modelInfo.GetPrefabs(_i).
                Last() ?? throw new ArgumentNullException(nameof(variation));

            uiRepo.ButtonIcon(grid).UITooltip("UI.AssignZone")
                .UIIcon(variation.icon)
                .UIHighlighted(()=>ColorSelected(_i), typeof(Signal.SettlerColorAssignmentChanged))
                .UIActive(()=>ColorSelected(_i), typeof(Signal.SettlerColorAssignmentChanged))
                .UIAction(()=>ColorToggle(_i))
                ;
        }
    }

    
}
}
