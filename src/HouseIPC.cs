/*
 * Shows a house's inhabitants as ten icon slots. Each slot shows the inhabitant's icon, or a
 * generic People icon when empty, and is redrawn on HouseInhabitantsChanged. Clicking an occupied
 * slot selects and follows that inhabitant.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class HouseIPC : AbstractIPC
{
	[InjectOptional] private SelectionController selectionController;
	[InjectOptional] private CameraTarget cameraTarget;
	
	public HouseCC house;

	readonly Color transparent = new Color(0, 0, 0, 0);

	public override void Initialize([CanBeNull] object o)
	{
		house = o as HouseCC;
		signalBus.Fire<Signal.HouseInhabitantsChanged>();
	}

	[CanBeNull]
	private Texture InhabitantTexture(int i)
	{
		if (house != null)
		{
			var actor = house.inhabitants.SafeGetByIndex(i);
			if (actor != null)
				return actor.Meta().Icon;
		}

		return IconTextureBuffer.Get("People");
	}

	/// <summary>
	/// Does nothing unless both optional services were injected.
	/// </summary>
	private void InhabitantToggle(int i)
	{
		if (house != null && !house.Equals(null))
		{
			var actor = house.inhabitants.SafeGetByIndex(i);
			if (actor != null)
				if (cameraTarget != null && 
				    selectionController != null)
				{
					selectionController.SelectObject(actor.gameObject);
					cameraTarget.Follow(actor.gameObject);
				}
		}
	}

	/// <summary>
	/// With capacity 4 and 2 inhabitants, slots 0-1 get the selected color, slots 2-3 the
	/// impossible color and slots 4-9 transparent.
	/// </summary>
	private Color InhabitantColor(int i)
	{
		if (house == null)
			return transparent;
		if (i < house.inhabitants.Count)
			return uiRepo.ColorSelected;
		if(i < house.type.HousingCapacity)
			return uiRepo.colorImpossible;
		return transparent;
	}

	public override void UpdateUI()
	{
		uiRepo.Label(gameObject).UIText(localization.Get("UI.Inhabitants"));

		var container = uiRepo.IconGridContainer(gameObject, 2, 6);
		for (var _i = 0; _i < 10; _i++)
		{ 
			// Copies the loop variable so each lambda keeps its own slot index; a for-loop
			// variable is shared across iterations.
			var i = _i;
			uiRepo.ButtonIcon(container)
				.UIIcon("People")
				.UIIconTex(() => InhabitantTexture(i), typeof(Signal.HouseInhabitantsChanged))
				.UIColorImage(() => InhabitantColor(i), typeof(Signal.HouseInhabitantsChanged))
				.UIDisableHighlight()
				.UIDisableBackground()
				.UIAction(() => InhabitantToggle(i));
		}
	}
}
