/*
 * Returns the install folders of the user's subscribed Steam Workshop items, or an empty list when
 * Steam is not initialized. It asks for up to 100 subscriptions. An item that reports no folder is
 * logged as an exception and skipped, so the list can be shorter than the number of subscriptions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;
using Steamworks;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class SteamWorkshopDownloader {
	[NotNull]
	public List<string> GetSteamWorkshopMods() {
		List<string> folders = new List<string>();
		if (!SteamManager.Initialized) {
			Debug.LogWarning("Steam not initialized, leaving.");
			return folders;
		}
		const int workshopItemCount = 100;
		PublishedFileId_t[] workshopItems = new PublishedFileId_t[workshopItemCount];
		int itemCount = (int)SteamUGC.GetSubscribedItems(workshopItems, workshopItemCount);
		for (int i = 0; i < itemCount; i++) {
			uint itemState = SteamUGC.GetItemState(workshopItems[i]);
			// The installed bit is only logged; folders are collected whatever the item state.
			uint itemInstalled = itemState & (uint) EItemState.k_EItemStateInstalled;
			// The value 1024 is the size of the buffer for the returned folder path.
			SteamUGC.GetItemInstallInfo(workshopItems[i], out ulong punSizeOnDisk, out string pchFolder, 1024,
										out uint punTimeStamp);
			Debug.Log(
				$"SteamUGC: ItemState {i} = {itemState}, installed = {itemInstalled}, punSizeOnDisk = {punSizeOnDisk}, folder = {pchFolder}, timestamp = {punTimeStamp}");
			if (!String.IsNullOrEmpty(pchFolder)) {
				folders.Add(pchFolder);
			} else {
				Debug.LogException(new Exception("Null folder returned by SteamUGC.GetItemInstallInfo."));
			}
		}
		return folders;
	}
}
