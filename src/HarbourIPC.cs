/*
 * Shows a shipping port panel with three parts. A status line is refreshed every second. An import
 * section lists importable item types with toggles for import and automation mode. An export
 * section lists exportable types with an export toggle. Each toggle flips a flag on the harbour
 * and fires HarbourModeChanged, which re-evaluates every toggle's highlight and its check or close
 * icon.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class HarbourIPC : AbstractIPC
{
	[Inject, NotNull] private ItemInfoTool itemInfoTool;
	[Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject, NotNull] GlobalInfo globalInfo;
	
	[CanBeNull] HarbourCC harbour;

	/// <summary>
	/// Firing the signal here makes already-bound toggles re-read their state from the new harbour.
	/// </summary>
	public override void Initialize([CanBeNull] object o)
	{
		harbour = o as HarbourCC;
		signalBus.Fire<Signal.HarbourModeChanged>();
	}

	public override void UpdateUI()
	{
		uiRepo.Label(gameObject)
			.UIText(StatusText, typeof(Signal.EverySecond)).
			UITooltip(GetStatusTooltip, 
				TooltipPosition, TooltipPivot, TooltipAnchor);
		
		uiRepo.HR(gameObject);
		
		ImportPanel();
		
		uiRepo.HR(gameObject);
		
		ExportPanel();
	}

	/// <summary>
	/// Unlike StatusText, this has no idle case: with no warning it always reports okay.
	/// </summary>
	[CanBeNull]
	private ToolTipInfo GetStatusTooltip()
	{
		if (harbour != null)
		{
			var warning = harbour.Warning();
			if (warning.Item1)
				return new ToolTipInfo(warning.Item2);
			return new ToolTipInfo("ShippingPort.Status.Okay");
		}
		
		return null;
	}

	/// <summary>
	/// A warning takes priority, then idle when both import and export are off, and otherwise okay.
	/// For example, import on, export off and no warning gives okay.
	/// </summary>
	private string StatusText()
	{
		if (harbour != null)
		{
			var warning = harbour.Warning();
			if(warning.Item1)
				return localization.Get(warning.Item2);
			
			if (harbour.import == false && harbour.export == false)
				return localization.Get("ShippingPort.Status.Idle");
			
			return localization.Get("ShippingPort.Status.Okay");
		}

		return "?";
	}
	
	/// <summary>
	/// Import prices are shown at twice the base price: a type priced 15 is listed as 30.
	/// </summary>
	private void ImportPanel()
	{
		uiRepo.Label(gameObject).UIText(localization.Get("UI.Import.Title"));
		var items = objectTypeRepo.All.Where(i => i != null)
			.Where(itemInfoTool.CanBeImported)
			.Where(i => i != null)
			.OrderBy(i => i.localizedName).ToList();

		
		uiRepo.ScrollableIconGridContainer(gameObject, out var grid);
		foreach (var type in items)
		{
			uiRepo.ButtonObjectType(grid.gameObject, type, TooltipPosition, TooltipPivot, TooltipAnchor)
				.UIText((itemInfoTool.Price(type) * 2).ToString());
		}
		
		uiRepo.ButtonLabelIcon(gameObject).UIText(localization.Get("UI.ShippingPort.Import"))
			.UITooltip("UI.ShippingPort.Import")
			.UIAction(ToggleImport)
			.UIHighlighted(() => harbour != null && harbour.import, typeof(Signal.HarbourModeChanged))
			.UIIconName(() => harbour != null && harbour.import ? "check" : "close", typeof(Signal.HarbourModeChanged));
		
		uiRepo.ButtonLabelIcon(gameObject).UIText(localization.Get("UI.ShippingPort.AutomationMode"))
			.UITooltip("UI.ShippingPort.AutomationMode")
			.UIAction(ToggleAutomation)
			.UIHighlighted(() => harbour != null && harbour.automationMode, typeof(Signal.HarbourModeChanged))
			.UIIconName(() => harbour != null && harbour.automationMode ? "check" : "close", typeof(Signal.HarbourModeChanged));
	}


	/// <summary>
	/// Export prices are shown at the base price from itemInfoTool, half of what the same type
	/// would show on the import side.
	/// </summary>
	private void ExportPanel()
	{
		var items = objectTypeRepo.All
			.Where(itemInfoTool.CanBeExported)
			.OrderBy(i => i.localizedName).ToList();

		uiRepo.Label(gameObject).UIText(localization.Get("UI.Export.Title"));
		
		uiRepo.ScrollableIconGridContainer(gameObject, out var grid);
		foreach (var type in items)
		{
			uiRepo.ButtonObjectType(grid.gameObject, type, TooltipPosition, TooltipPivot, TooltipAnchor)
				.UIText(itemInfoTool.Price(type).ToString());
		}
		
		uiRepo.ButtonLabelIcon(gameObject).UIText(localization.Get("UI.ShippingPort.Export"))
			.UITooltip("UI.ShippingPort.Export")
			.UIAction(ToggleExport)
			.UIHighlighted(() => harbour != null && harbour.export, typeof(Signal.HarbourModeChanged))
			.UIIconName(() => harbour != null && harbour.export ? "check" : "close", typeof(Signal.HarbourModeChanged));
	}

    /// <summary>
    /// Each toggle does nothing without a harbour. Otherwise it fires HarbourModeChanged after
    /// flipping its flag, so the bound buttons redraw.
    /// </summary>
    private void ToggleImport()
    {
	    if (harbour != null)
	    {
		    harbour.import = !harbour.import;
		    signalBus.Fire<Signal.HarbourModeChanged>();
	    }
    }
    
    private void ToggleAutomation()
    {
	    if (harbour != null)
	    {
		    harbour.automationMode = !harbour.automationMode;
		    signalBus.Fire<Signal.HarbourModeChanged>();
	    }
    }

	private void ToggleExport()
	{
		if (harbour != null)
		{
			harbour.export = !harbour.export;
			signalBus.Fire<Signal.HarbourModeChanged>();
		}
	}
}
