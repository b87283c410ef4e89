/*
 * Shows one button with the logistics icon and the selected cargo ship's status, re-read on
 * CargoShipModeChanged. The text is empty when the selection is not a CargoShipCC.
 */
namespace Base {
using System;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Assertions;
using JetBrains.Annotations;
using Object = UnityEngine.Object;
using UnityEngine.UI;

public class CargoShipIPC : AbstractIPC {
    [CanBeNull] public CargoShipCC ship;
    public override void Initialize(object? o) {
        ship = o as CargoShipCC;
    }
    
    public override void UpdateUI() {
        uiRepo.ButtonLabelIcon(gameObject)
            .UIIcon("Logistics")
            .UIText(()=> (ship == null) ? "" : localization.Get(ship.GetStatus()), typeof(Signal.CargoShipModeChanged))
            .UITooltip(() => new ToolTipInfo("UI.LogisticsSystem"), TooltipPosition, TooltipPivot, TooltipAnchor)
            ;
    }

}
}
