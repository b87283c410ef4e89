/*
 * Shows one message panel with icon-parsed text and a tooltip of the raw text, and reacts to
 * clicks. Init must run first. It injects dependencies, stores the linked tile and object, and can
 * start a 30-second timer that calls Close. Afterwards, a left click moves the camera to the tile
 * and selects the object, each only when available. A right click fades the panel out if
 * destroyOnClick is set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using JetBrains.Annotations;
using Zenject;
#pragma warning disable 649

public sealed class MessagePanelController : MonoBehaviour, IPointerDownHandler {
    const int TimeToAutoDestroy = 30; // seconds

	[Inject] [NotNull] SpriteSheetUpdater spriteSheetUpdater = null;
	[Inject] [NotNull] IconParser iconParser = null;

	[InjectOptional] [CanBeNull] CameraTarget cameraTarget = null;
	[InjectOptional] [CanBeNull] SelectionController selectionController = null;
	public bool destroyOnClick = true;

	Tile place;
	GameObject go;

	public void Init([NotNull] string message, [NotNull] string uncut, [CanBeNull] GameObject _go, [CanBeNull] Tile _place, bool _autodestroy)
	{
		if(message == null)
		{
			throw new ArgumentNullException(nameof(message));
		}

		// Injection has to happen before spriteSheetUpdater and iconParser are used just below.
		ExtInjection.Inject(this);

		place = _place;
		go = _go;

		TextMeshProUGUI tmp = gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>();
		tmp.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
		tmp.text = iconParser.Parse(message);
		gameObject.UITooltip(() => new ToolTipInfo(uncut), Vector3.zero);
		if(_autodestroy)
		{
			gameObject.AddComponentNotNull<DelayedExecutor>().Init(TimeToAutoDestroy, Close);
		}
	}

	public void OnPointerDown([NotNull] PointerEventData eventData)
	{
		if(eventData.button == PointerEventData.InputButton.Left)
		{
			if(place != null && cameraTarget != null)
			{
				cameraTarget.Set(place.x, place.y);
			}
			if(selectionController != null && go != null)
			{
				selectionController.SelectObject(go);
			}
		}
		if (eventData.button == PointerEventData.InputButton.Right && destroyOnClick) {
			Close();
        }
	}

	void Close()
	{
		// Unity's overloaded null comparison is true for a destroyed component, so the fade is
		// only started while this component still exists.
		if(this != null)
		{
			WelmeraThreadDispatcher.Register(Util.FadeOut(gameObject));
		}
	}
}
