/*
 * Lists the user's mods as buttons sorted by mod name and lets the player pick one and submit it
 * through the workshop uploader, which reports progress in a status label. Selecting a mod enables
 * Submit only when the mod is the player's own. UpdateUI rebuilds both the list and the controls
 * from scratch.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class ModInfoScreen : ModalPanel
{
	[Inject]
	[NotNull]
	private UserModRepo userModRepo;

	[Inject]
	[NotNull]
	private SteamWorkshopUploader steamWorkshopUploader;

	public GameObject container;

	public GameObject containerControls;

	private UserModInfoCollection selectedMod;

	private GameObject buttonSubmit;

	private GameObject labelResult;

	public override string ButtonID => null;

	[NotNull]
	private IOrderedEnumerable<UserModInfoCollection> ModInfoCollections => from m in userModRepo
		where m != null
		orderby m.modinfo?.ModName
		select m;

	private void Start()
	{
		UpdateUI();
	}

	public override void UpdateUI()
	{
		if (container != null)
		{
			container.ClearChildren();
			foreach (UserModInfoCollection modInfoCollection in ModInfoCollections)
			{
				// This copy is what the tooltip and click lambdas capture.
				UserModInfoCollection modInfo = modInfoCollection;
				// If building one mod's button fails, the error is logged and the rest of the list
				// is still built.
				try
				{
					if (container == null)
					{
						throw new NullReferenceException("container");
					}
					uiRepo.BigButton(container, modInfo.StatusIcon(), localization.Get("Mod." + modInfo.modinfo?.ModName), localization.Get("Mod." + modInfo.modinfo?.ModName + ".Desc")).UITooltip(() => new ToolTipInfo(modInfo)).UIIcon(modInfo.own ? "Build" : "People")
						.UIAction(delegate
						{
							selectedMod = modInfo;
							UpdateButtonState();
						});
				}
				catch (Exception innerException)
				{
					Debug.LogException(new Exception($"Error creating ui for {modInfoCollection}", innerException));
				}
			}
		}
		if (!(containerControls != null))
		{
			return;
		}
		containerControls.ClearChildren();
		buttonSubmit = uiRepo.ButtonLabelIcon(containerControls).UIText(localization.Get("UI.Modding.Submit")).UIIcon("Build").UIAction(SubmitMod);
		// Submit starts disabled after every rebuild, even if a mod is still selected, until a mod
		// is picked again.
		buttonSubmit.GetComponentNotNull<WelmeraButton>().SetButtonEnabled(value: false);
		if (containerControls == null)
		{
			throw new NullReferenceException("containerControls");
		}
		uiRepo.ButtonLabelIcon(containerControls).UIIcon("Empty").UIText(localization.Get("UI.Modding.Legal"))
			.UITextWidth(1000f)
			.UITextEnableWrapping()
			.UIAction(delegate
			{
				Application.OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
			});
		labelResult = uiRepo.ButtonLabelIcon(containerControls).UIIcon("Empty").UIText(localization.Get("UI.Modding.State.Idle"))
			.UITextWidth(1000f);
	}

	private void SubmitMod()
	{
		Debug.Log($"selectedMod = {selectedMod}");
		// Nothing is sent until a mod is selected and the status label exists.
		if (selectedMod != null && labelResult != null)
		{
			steamWorkshopUploader.SubmitMod(selectedMod, labelResult);
		}
	}

	private void UpdateButtonState()
	{
		// Only own mods enable Submit; picking a mod not owned afterwards disables it again.
		if (buttonSubmit != null)
		{
			buttonSubmit.GetComponentNotNull<WelmeraButton>().SetButtonEnabled(value: selectedMod != null && selectedMod.own);
		}
	}
}
