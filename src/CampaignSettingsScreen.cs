/*
 * Modal panel where the player picks a campaign size and a starting loadout, then starts the
 * campaign. Choices go straight into the shared GlobalInfo and are announced by signals, which the
 * buttons are given as refresh triggers. Starting fades in the loading screen, clears the world
 * and loads the world map scene, moving shared bindings into the new scene's container.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;


public class CampaignSettingsScreen : ModalPanel
{
	[Inject]
	[NotNull]
	private ZenjectSceneLoader sceneLoader;

	[Inject]
	[NotNull]
	private GlobalInfo globalInfo;

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private CampaignLoadoutRepo campaignLoadoutRepo;

	private const int CellWidth = 310;

	[NotNull]
	public GameObject PanelControls;

	[CanBeNull]
	public CanvasGroup loadingscreen;

	public GameObject PanelModifiers;

	public GameObject PanelSize;

	private CampaignLoadoutInfo selectedLoadout;

	public override string ButtonID => null;

	public void Start()
	{
		if (this.PanelControls == null)
		{
			throw new NullReferenceException("PanelControls");
		}
		// Sizes 0 to 4 each get a button whose label key is built from the index.
		for (int i = 0; i < 5; i++)
		{
			this.AddButtonForSize(i);
		}
		AddLoadOuts();
		AddControlButtons();
		signalBus.Fire<Signal.SkirmishSettingsChanged>(null);
	}

	private void AddLoadOuts()
	{
		// The first loadout is selected by default, and an empty repo throws rather than leaving
		// GlobalInfo without a loadout.
		this.selectedLoadout = this.campaignLoadoutRepo.Loadouts.FirstOrDefault() ?? throw new Exception("No loadouts");
		this.globalInfo.SelectedLoadout = this.selectedLoadout;
		foreach (CampaignLoadoutInfo campaignLoadoutInfo in this.campaignLoadoutRepo.Loadouts)
		{
			CampaignLoadoutInfo loadout = campaignLoadoutInfo;
			GameObject gameObject = new GameObject();
			if (gameObject == null)
			{
				throw new NullReferenceException("go");
			}
			gameObject.SetParent(this.PanelModifiers, true);
			GridLayoutGroup grid = gameObject.AddComponentNotNull<GridLayoutGroup>();
			grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			grid.constraintCount = 1;
			grid.cellSize = 45f * Vector2.one;
			if (gameObject.transform != null)
			{
				gameObject.transform.localScale = Vector3.one;
			}
			// The arrow shows only beside the selected loadout and is re-evaluated on
			// CampaignLoadoutChanged; clicking stores the choice both locally and in GlobalInfo.
			uiRepo.ButtonIcon(gameObject).UIIconName(() => (this.selectedLoadout == loadout) ? "ArrowRight" : "Empty", typeof(Signal.CampaignLoadoutChanged)).UIActive(boolCondition: true)
				.UIIconSize(25)
				.UIAction(delegate
				{
					this.selectedLoadout = loadout;
					this.globalInfo.SelectedLoadout = loadout;
					signalBus.Fire<Signal.CampaignLoadoutChanged>(null);
				})
				.UIDisableBackground()
				.UIDisableHighlight();
			if (loadout.Content == null)
			{
				continue;
			}
			// Content is a comma list of parts, each optionally prefixed by a count, e.g. "3*name"
			// gives count 3 and part name, while "name" alone gives count 1.
			string[] parts = loadout.Content.Split(',');
			foreach (string part in parts)
			{
				int count = 1;
				string partname = part.NN("part");
				if (part.Contains("*"))
				{
					count = part.Split('*')[0].NN("?").ToInt();
					partname = part.Split('*')[1].NN("part*");
				}
				ObjectType otype = this.objectTypeRepo.Get(partname);
				// Each part icon shows its count and a tooltip, and is highlighted while its
				// loadout is selected; clicking any icon selects the whole loadout.
				uiRepo.ButtonIcon(gameObject).UIIcon(otype.GetIcon()).UIText(count.ToString())
					.UIActive(boolCondition: true)
					.UITooltip(() => new ToolTipInfo(otype))
					.UIHighlighted(() => this.selectedLoadout == loadout, typeof(Signal.CampaignLoadoutChanged))
					.UIAction(delegate
					{
						this.selectedLoadout = loadout;
						this.globalInfo.SelectedLoadout = loadout;
						signalBus.Fire<Signal.CampaignLoadoutChanged>(null);
					})
					.UIDisableHighlight();
			}
		}
	}

	private void AddControlButtons()
	{
		uiRepo.ButtonLabelIcon(this.PanelControls).UIIcon("Check").UIText(localization.Get("UI.Start")).UIAction(StartCampaign);
		uiRepo.ButtonLabelIcon(this.PanelControls).UIIcon("Close").UIText(localization.Get("UI.Cancel")).UIAction(DeactivateAll);
	}

	public void StartCampaign()
	{
		WelmeraThreadDispatcher.Register(FadeOutCampaign());
	}

	[NotNull]
	private IEnumerator FadeOutCampaign()
	{
		IEnumerator fadeout = FadeOut();
		if (fadeout != null)
		{
			// Waits one frame per fade step, so the world is cleared and the scene load starts
			// only after the screen is fully opaque.
			while (fadeout.MoveNext())
			{
				yield return null;
			}
			signalBus.Fire<Signal.ClearWorldRequest>(null);
			// Shared bindings are buffered before the load and re-attached in SetupContainer,
			// which the loader calls with the new scene's container.
			CodeReflectionBinder.BufferSharedBindings(null);
			sceneLoader.LoadSceneAsync(SceneNames.WorldMap, LoadSceneMode.Single, this.SetupContainer);
			yield break;
		}
		throw new NullReferenceException("fadeout");
	}

	private IEnumerator FadeOut()
	{
		// Alpha rises by 0.025 per frame, about 40 frames in all, and is then forced to exactly 1
		// to absorb float rounding.
		yield return null;
		if (this.loadingscreen != null && this.loadingscreen.gameObject != null)
		{
			this.loadingscreen.gameObject.SetActive(value: true);
		}
		for (float i = 0f; i < 1f; i += 0.025f)
		{
			// This is compared with null because the Unity object may be destroyed while the fade
			// is still running.
			if (this != null && this.loadingscreen != null)
			{
				this.loadingscreen.alpha = i;
			}
			yield return null;
		}
		if (this != null && this.loadingscreen != null)
		{
			this.loadingscreen.alpha = 1f;
		}
	}

	private void SetupContainer([NotNull] DiContainer Container)
	{
		CodeReflectionBinder.AttachSharedBindings(Container);
	}

	private void AddButtonForSize(int size)
	{
		string text = localization.Get(string.Format("MainMenu.Campaign.Size.{0}", size));

		int _size = size;

		uiRepo.ButtonLabelIcon(this.PanelSize).UIIcon("Size").UIText(text).UITextWidth(310f)
			.UIHighlighted(() => globalInfo.CampaignSize == _size, typeof(Signal.SkirmishSettingsChanged))
			.UIAction(delegate
			{
				globalInfo.CampaignSize = _size;
				signalBus.Fire<Signal.SkirmishSettingsChanged>(null);
			});
	}
}
