/*
 * Fills an info panel row for the selected logistics client with an icon, a warning flag,
 * localized status text, a tooltip and a fixed 40-unit height. Initialize stores the client, or
 * null if the object passed in is not one. UpdateUI binds the flag and the text to separate calls
 * of the logistics status Warning, with EverySecond and InfoPanelNewSelection as their update
 * signals.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class LogisticsClientIPC : AbstractIPC {
    [Inject]
    [NotNull]
    private LogisticsSystemStatusUtil logisticsSystem;

    public ILogisticsClient selectedStation;

    public override void Initialize([CanBeNull] object o) {
        selectedStation = o as ILogisticsClient;
    }

    public override void UpdateUI() {
        GameObject uIWarning
            = uiRepo.ButtonLabelIcon(gameObject)
                    .UIIcon("Logistics")
                    .UIWarning(() => logisticsSystem.Warning(selectedStation, false)
                                                    .Item1,
                               typeof(Signal.EverySecond),
                               typeof(Signal.InfoPanelNewSelection))
                    .UIText(() => localization.Get(logisticsSystem.Warning(selectedStation, false)
                                                                  .Item2),
                            typeof(Signal.EverySecond),
                            typeof(Signal.InfoPanelNewSelection));

        uIWarning.UITooltip(() => new ToolTipInfo("UI.LogisticsSystem"))
                 .UITextEnableWrapping()
                 .UIOverrideHeight(40f);
    }
}
