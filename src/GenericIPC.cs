/*
 * Builds the info panel for a selected game object or zone: a title and a description bound to the
 * new-selection signal, plus four icon buttons along the top edge for following with the camera,
 * opening the production tree, cloning and deconstructing. Initialize must run before UpdateUI,
 * because every bound callback reads the two fields it sets. Title, description, tooltip and the
 * production tree use selectedObject. Follow, clone and deconstruct use objectToFollow, which for
 * a zone is a new empty object placed at the zone's center.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Object = UnityEngine.Object;

public class GenericIPC : AbstractIPC
{
	public GameObject selectedObject;
	public GameObject objectToFollow;

	[Inject, NotNull] private DebugModeState debugModeState;
	[Inject, NotNull] private InputUtil inputUtil;
	[Inject, NotNull] private ObjectDestroyer objectDestroyer;
	[Inject, NotNull] private CameraTarget cameraTarget;
	[Inject, NotNull] private IconParser iconParser;
	[Inject, NotNull] private SpriteSheetUpdater spriteSheetUpdater;
	[Inject, NotNull] private ProductionTreeWindowCC productionTreeWindowCc;
	[Inject, NotNull] private BuildingCloner buildingCloner;

	/// <summary>
	/// For a zone, the camera follows the placeholder object at the zone's center, not the zone
	/// itself.
	/// </summary>
	private void Follow()
	{
		cameraTarget.Follow(objectToFollow);
	}
	
	/// <summary>
	/// Each button is built from the "ui/CloseButton" prefab and throws if the prefab has no
	/// RawImage child or WelmeraButton component. The four Add*Button methods differ only in x
	/// offset, icon and action. The offsets -10, -35, -60 and -85 line the buttons up 25 units
	/// apart, leftward from the corner.
	/// </summary>
	void AddFollowButton([NotNull] GameObject go)
	{
		if (go == null)
			throw new ArgumentNullException(nameof(go));
		
		var btn = Instantiate(Resources.Load<GameObject>("ui/CloseButton"), go.transform);  
		if(btn == null)
			throw new ArgumentNullException(nameof(btn));
		var rt = btn.GetComponent<RectTransform>();
		if(rt != null)
		{
			rt.anchoredPosition = new Vector2(-10, -10);
		}
		var icon = btn.GetComponentInChildren<RawImage>();
		if(icon == null)
			throw new ArgumentNullException("rawImage");
		icon.texture = IconTextureBuffer.Get("Target");
		
		var mb = btn.GetComponent<WelmeraButton>();
		if(mb == null)
			throw new ArgumentNullException("welmeraButton");
		
		btn.UIAction(Follow).UITooltip(() => new ToolTipInfo("UI.Follow"), TooltipPosition, TooltipPivot, TooltipAnchor);
	}


	void AddEncyclopediaButton([NotNull] GameObject go)
	{
		if (go == null)
			throw new ArgumentNullException(nameof(go));
		
		var btn = Instantiate(Resources.Load<GameObject>("ui/CloseButton"), go.transform);  
		if(btn == null)
			throw new ArgumentNullException(nameof(btn));
		var rt = btn.GetComponent<RectTransform>();
		if(rt != null)
		{
			rt.anchoredPosition = new Vector2(-35, -10);
		}
		var icon = btn.GetComponentInChildren<RawImage>();
		if(icon == null)
			throw new ArgumentNullException("rawImage");
		icon.texture = IconTextureBuffer.Get("Book");
		
		var mb = btn.GetComponent<WelmeraButton>();
		if(mb == null)
			throw new ArgumentNullException("welmeraButton");
		
		btn.UIAction(OpenInProductionTree).UITooltip(() => new ToolTipInfo("UI.ProductionTree"), TooltipPosition, TooltipPivot, TooltipAnchor);
	}

	void AddCloneButton([NotNull] GameObject go)
	{
		if (go == null)
			throw new ArgumentNullException(nameof(go));
		
		var btn = Instantiate(Resources.Load<GameObject>("ui/CloseButton"), go.transform);  
		if(btn == null)
			throw new ArgumentNullException(nameof(btn));
		var rt = btn.GetComponent<RectTransform>();
		if(rt != null)
		{
			rt.anchoredPosition = new Vector2(-60, -10);
		}
		var icon = btn.GetComponentInChildren<RawImage>();
		if(icon == null)
			throw new ArgumentNullException("rawImage");
		icon.texture = IconTextureBuffer.Get("Clone");
		
		var mb = btn.GetComponent<WelmeraButton>();
		if(mb == null)
			throw new ArgumentNullException("welmeraButton");
		
		// The enabled state is evaluated again whenever InfoPanelNewSelection fires, so it follows
		// the current selection.
		btn.UIEnabled(CloneEnabled, typeof(Signal.InfoPanelNewSelection))
			.UIAction(()=> buildingCloner.CloneBuilding(objectToFollow))
			.UITooltip(() => new ToolTipInfo("UI.Clone"), TooltipPosition, TooltipPivot, TooltipAnchor);
	}

	void AddDeconstructButton([NotNull] GameObject go)
	{
		if (go == null)
			throw new ArgumentNullException(nameof(go));
		
		var btn = Instantiate(Resources.Load<GameObject>("ui/CloseButton"), go.transform);  
		if(btn == null)
			throw new ArgumentNullException(nameof(btn));
		var rt = btn.GetComponent<RectTransform>();
		if(rt != null)
		{
			rt.anchoredPosition = new Vector2(-85, -10);
		}
		var icon = btn.GetComponentInChildren<RawImage>();
		if(icon == null)
			throw new ArgumentNullException("rawImage");
		icon.texture = IconTextureBuffer.Get("wreckingball");
		
		var mb = btn.GetComponent<WelmeraButton>();
		if(mb == null)
			throw new ArgumentNullException("welmeraButton");
		
		// A click only opens a confirmation dialog; the object is deconstructed or deleted only on
		// confirm, and cancel does nothing. The dialog text gets an empty name if objectToFollow
		// is null.
		btn.UIEnabled(DeconstructEnabled, typeof(Signal.InfoPanelNewSelection))
			.UIAction(() =>
			{
				Action confirm = () => { objectDestroyer.CreateDeconstructionJobOrDelete(objectToFollow); };
				Action cancel = () => { };
				ConfirmationController.Open(confirm, cancel, localization.Get("UI.QuickDeconstruct", objectToFollow != null ? objectToFollow.Meta().givenname : ""));
			})
			.UITooltip(() => new ToolTipInfo("UI.ClearZone"), TooltipPosition, TooltipPivot, TooltipAnchor);
	}

	/// <summary>
	/// True only when the followed object has meta and at least one of its MonoBehaviours
	/// implements IDeconstructable.
	/// </summary>
	private bool DeconstructEnabled()
	{
		if (objectToFollow != null && objectToFollow.HasMeta())
		{
			var components = objectToFollow.GetComponents<MonoBehaviour>().NN("?");
			return components.Any(e => e is IDeconstructable);
		}

		return false;
	}

	/// <summary>
	/// Cloning is offered only for objects whose type carries building info.
	/// </summary>
	private bool CloneEnabled()
	{
		return objectToFollow != null && 
		       objectToFollow.HasMeta() && 
		       objectToFollow.GetObjectType().buildingInfo != null;
	}

	/// <summary>
	/// A ZoneCC argument is not a GameObject, so selectedObject stays null for zones, and the title
	/// and description fall back to "??".
	/// </summary>
	public override void Initialize([CanBeNull] object o)
	{
		selectedObject = o as GameObject;
		objectToFollow = selectedObject;
		
		var zone = o as ZoneCC;
		if (zone != null)
		{
			objectToFollow = new GameObject();
			if(objectToFollow == null)
				throw new NullReferenceException(nameof(objectToFollow));
			if(objectToFollow.transform == null)
				throw new NullReferenceException(nameof(objectToFollow) + ".transform");
			objectToFollow.transform.position = zone.GetCenter();
		}
	}
	
	/// <summary>
	/// Button creation order sets their sibling order under the panel. The description label is
	/// fixed at 100 high with wrapping on. Its text component gets the sprite asset from
	/// spriteSheetUpdater when the label has one.
	/// </summary>
	public override void UpdateUI()
	{
		uiRepo.Title(gameObject).UIText(Title, typeof(Signal.InfoPanelNewSelection)).UITooltip(ToolTip, TooltipPosition, TooltipPivot, TooltipAnchor);
		
		AddFollowButton(gameObject);
		AddEncyclopediaButton(gameObject);
		AddCloneButton(gameObject);
		AddDeconstructButton(gameObject);
		
		var tmp = uiRepo.Label(gameObject).UIText(Desc, typeof(Signal.InfoPanelNewSelection)).UIOverrideHeight(100).UITextEnableWrapping().UITooltip(ToolTip, TooltipPosition, TooltipPivot, TooltipAnchor).GetComponentInChildren<TMPro.TextMeshProUGUI>();
		if(tmp != null)
			tmp.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
	}

	/// <summary>
	/// With alt held in debug mode, this destroys the followed object instead of opening the
	/// production tree.
	/// </summary>
	private void OpenInProductionTree()
	{
		if (selectedObject != null)
		{
			if (inputUtil.alt() && debugModeState)
			{
				objectDestroyer.Destroy(objectToFollow, true);
				return;
			}
			
			var ot = selectedObject.GetObjectType();
			productionTreeWindowCc.ShowObject(ot);
		}
	}

	[CanBeNull]
	private ToolTipInfo ToolTip()
	{
		if (selectedObject != null)
			return new ToolTipInfo(selectedObject.GetObjectType());
		return null;
	}

	[NotNull]
	private string Title()
	{
		if(selectedObject != null)
			return selectedObject.Meta().type.localizedName;
		return "??";
	}

	/// <summary>
	/// Returns "???" when the parser gives null for a selected object, and "??" when nothing is
	/// selected.
	/// </summary>
	[NotNull]
	private string Desc()
	{
		if (selectedObject != null)
		{
			var meta = selectedObject.Meta();
			return iconParser.Parse(meta.type.localizedDescStripped) ?? "???";
		}

		return "??";
	}
}
