/*
 * Info panel for a selected train station with one button that toggles FullLoad. The button's
 * highlight is re-read from IsFullLoad when a new selection is made or a TrainStationModeChanged
 * signal fires.
 */
using JetBrains.Annotations;
using UnityEngine;

public class TrainStationIPC : AbstractIPC
{
	public TrainStationCC selectedStation;
	
	public override void Initialize([NotNull] object o)
	{
		// A non-station argument leaves this null, which both handlers tolerate.
		selectedStation = o as TrainStationCC;
	}
	
	public override void UpdateUI()
	{
		uiRepo.Title(gameObject).UIText(localization.Get("UI.TrainStation"));

		uiRepo.ButtonLabelIcon(gameObject)
			.UIText(localization.Get("UI.TrainStation.WaitForFull"))
			.UITooltip("UI.TrainStation.WaitForFull")
			.UIAction(ToggleWait)
			.UIHighlighted(IsFullLoad, 
				typeof(Signal.InfoPanelNewSelection), 
				typeof(Signal.TrainStationModeChanged))
			.UIIcon("SelectAll");
	}
	
	private bool IsFullLoad() => selectedStation != null && selectedStation.FullLoad;
	
	private void ToggleWait()
	{
		if (selectedStation == null) return;
		selectedStation.FullLoad = !selectedStation.FullLoad;
		// This signal refreshes the highlight.
		signalBus.Fire<Signal.TrainStationModeChanged>();
	}
}
