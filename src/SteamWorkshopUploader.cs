/*
 * Publishes a user mod folder to the Steam Workshop. SubmitMod looks for FileID.txt in the folder.
 * Without that file, it creates a new item asynchronously, and OnCreated stores the returned id in
 * FileID.txt and calls UpdateMod with base info. With the file, it reuses the stored id and calls
 * UpdateMod without base info. UpdateMod fills one update handle with visibility, tags, content
 * and an optional preview, submits it, and OnSubmitted reports the result. Status text at each
 * stage is written into labelResult, so a later callback overwrites an earlier message.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Steamworks;
using Zenject;
using JetBrains.Annotations;
using System;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class SteamWorkshopUploader {
	[Inject]
	[NotNull]
	private Localization localization;
	public void SubmitMod([NotNull] UserModInfoCollection selectedMod, [NotNull] GameObject labelResult) {
		if (labelResult == null) {
			throw new ArgumentNullException(nameof(labelResult));
		}
		Debug.Log("SteamUGC: SubmitMod");
		if (!SteamManager.Initialized) {
			labelResult.UIText(localization.Get("UI.Modding.State.SteamNotInitialized"));
			Debug.LogWarning("SteamUGC: Steam not initialized, aborting.");
			return;
		}
		Debug.Log($"SteamUGC: SteamUtils.GetAppID() = {SteamUtils.GetAppID()}");

		// FileID.txt is what links the folder to an existing workshop item; without it, a submit
		// creates a new item.
		string modid_file = Path.Combine(selectedMod.Directory, "FileID.txt");
		if (!File.Exists(modid_file)) {
			var itemCreation = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
			// The lambda captures the mod and the label, so OnCreated receives them together with
			// the creation result.
			var temp = CallResult<CreateItemResult_t>.Create((t, b) => OnCreated(t, b, selectedMod, labelResult));
			if (temp == null) {
				throw new NullReferenceException(nameof(temp));
			}
			labelResult.UIText(localization.Get("UI.Modding.State.Submitting"));
			temp.Set(itemCreation);
		} else {
			string id_file_str = File.ReadAllText(modid_file);
			// UInt64.Parse accepts surrounding whitespace, but it throws on empty or non-numeric
			// file content.
			PublishedFileId_t modID = new PublishedFileId_t(UInt64.Parse(id_file_str));
			Debug.Log($"SteamUGC: Reusing id {modID}");
			labelResult.UIText(localization.Get("UI.Modding.State.Updating"));
			UpdateMod(selectedMod, modID, false, labelResult);
		}
	}

	private void OnCreated(CreateItemResult_t create_item_result_t, bool biofailure, [NotNull] UserModInfoCollection selectedMod, [NotNull] GameObject labelResult){
		Debug.Log($"SteamUGC: Created! {biofailure}");
		Debug.Log($"SteamUGC: createItemResultT.m_eResult = {create_item_result_t.m_eResult}");
		Debug.Log($"SteamUGC: selectedMod = {selectedMod}");
		// Only k_EResultOK continues the upload; the I/O failure flag is only logged.
		bool ok = create_item_result_t.m_eResult == EResult.k_EResultOK;
		Debug.Log($"SteamUGC: ok = {ok}");
		if (!ok) {
			labelResult.UIText(localization.Get("UI.Modding.State.CreationFailed", create_item_result_t.m_eResult.ToString()));
			return;
		}

		PublishedFileId_t modID = create_item_result_t.m_nPublishedFileId;
		Debug.Log($"SteamUGC: modID = {modID}");

		Debug.Log($"SteamUGC: WriteID.");
		// The id is saved before the update starts, so a later failure still leads the next submit
		// to reuse this item.
		File.WriteAllText(Path.Combine(selectedMod.Directory, "FileID.txt"), modID.m_PublishedFileId.ToString());

		bool user_needs_to_accept_workshop_legal_agreement
			= create_item_result_t.m_bUserNeedsToAcceptWorkshopLegalAgreement;
		// The legal agreement flag is only logged and does not change the flow.
		Debug.Log($"userNeedsToAcceptWorkshopLegalAgreement = {user_needs_to_accept_workshop_legal_agreement}");

		UpdateMod(selectedMod, modID, true, labelResult);
	}

	private void UpdateMod([NotNull] UserModInfoCollection selectedMod, PublishedFileId_t modID,
						  bool updateBaseinfo, [NotNull] GameObject labelResult) {
		if (selectedMod == null) {
			throw new ArgumentNullException(nameof(selectedMod));
		}
		Debug.Log("SteamUGC: Start update.");
		// Every Set call below attaches to this handle; nothing is sent until SubmitItemUpdate.
		UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), modID);

		// Title and description are sent only for newly created items; the description is fixed
		// text.
		if (updateBaseinfo) {
			if (selectedMod.modinfo == null) {
				throw new NullReferenceException(nameof(selectedMod.modinfo));
			}
			Debug.Log("SteamUGC: SetItemTitle.");
			SteamUGC.SetItemTitle(updateHandle, selectedMod.modinfo.ModName);

			// Change the content
			Debug.Log("SteamUGC: SetItemDesc.");
			SteamUGC.SetItemDescription(updateHandle, "Test description");
		}
		Debug.Log("SteamUGC: SetItemVisibility.");
		SteamUGC.SetItemVisibility(updateHandle,
								   ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
		// Only the mod tags that are also in this list are sent; for example Tags ["Animal","Foo"]
		// yields ["Animal"].
		List<string> steamUgcTag = new List<string> {
			"Item",
			"Animal",
			"Gameplay",
			"Workshop",
			"Building",
			"Vehicle",
			"Terrain",
			"Diorama",
			"Other",
			"Farming",
			"Bundle"
		};

		if (selectedMod.modinfo == null) {
			throw new NullReferenceException(nameof(selectedMod.modinfo));
		}
		if (selectedMod.modinfo.Tags == null) {
			throw new NullReferenceException(nameof(selectedMod.modinfo.Tags));
		}
		var intersection = selectedMod.modinfo.Tags.Intersect(steamUgcTag).ToList();
		Debug.Log("SteamUGC: SetItemTags " + intersection.Cat());
		SteamUGC.SetItemTags(updateHandle, intersection);

		Debug.Log("SteamUGC: SetItemContent.");
		// The whole mod folder is uploaded as content, including FileID.txt.
		SteamUGC.SetItemContent(updateHandle, selectedMod.Directory);

		// add preview file
		string previewPath = Path.Combine(selectedMod.Directory, "thumbnail.png");
		Debug.Log($"SteamUGC: Thumbnail = {previewPath} exist = {File.Exists(previewPath)}.");
		if (File.Exists(previewPath)) {
			long size = new FileInfo(previewPath).Length;
			// A thumbnail of 1,000,000 bytes or more ends the method before SubmitItemUpdate, so
			// none of the values set on the handle are submitted.
			if (size >= 1000000) {
				Debug.Log($"SteamUGC: Thumbnail size = {size}, aborting.");
				labelResult.UIText(localization.Get("UI.Modding.State.PreviewTooBig"));
				return;
			}
			SteamUGC.SetItemPreview(updateHandle, previewPath);
		}
		Debug.Log("SteamUGC: Submit.");
		// Commit change
		SteamAPICall_t submit = SteamUGC.SubmitItemUpdate(updateHandle, "Update");
		var temp = CallResult<SubmitItemUpdateResult_t>.Create((t, b) => OnSubmitted(t, b, labelResult));
		if (temp == null) {
			throw new NullReferenceException(nameof(temp));
		}
		temp.Set(submit);
		// The overlay page opens right after the submit call, without waiting for OnSubmitted.
		string url = $"steam://url/CommunityFilePage/{modID}";
		Debug.Log($"SteamUGC: url = {url}");
		SteamFriends.ActivateGameOverlayToWebPage(url);
	}

	private void OnSubmitted(SubmitItemUpdateResult_t param, bool biofailure, [NotNull] GameObject labelResult){
		Debug.Log($"SteamUGC: OnSubmitted");
		Debug.Log($"SteamUGC: m_eResult = {param.m_eResult}");
		Debug.Log($"SteamUGC: biofailure = {biofailure}");
		// On failure, the same CreationFailed text is used as for item creation, filled in with
		// the result code.
		if (param.m_eResult == EResult.k_EResultOK) {
			labelResult.UIText(localization.Get("UI.Modding.State.UpdateSuccess"));
		} else {
			labelResult.UIText(localization.Get("UI.Modding.State.CreationFailed", param.m_eResult.ToString()));
		}
	}
}
