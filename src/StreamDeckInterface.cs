/*
 * Links the game to an external file pair named from pathLibrary.StreamDeckFile. On Start it
 * writes a fixed list of object ids, one per line, to the ".out" file when the player setting is
 * on, and otherwise destroys its own GameObject. Each frame it checks the ".in" file. When that
 * file's write time is newer than last seen and the world is finished, it cancels any current
 * action and starts building the type whose id the file holds.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#pragma warning disable 649

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 1, false)]
public class StreamDeckInterface : MonoBehaviour {
	[Inject] [NotNull]
	PathLibrary pathLibrary;
	[Inject] [NotNull]
	WorldController worldController;
	[Inject] [NotNull]
	InputManager inputManager;
	[Inject] [NotNull]
	ObjectTypeRepo objectTypeRepo;
	[Inject] [NotNull]
	PlayerSettings playerSettings;
	DateTime? lastchecktime;

	void Export() {
		var allowedobjects = "Bonfire,OutpostBonfire,ZeppelinDepotStation,Depot5x5,Inserter,";
		allowedobjects += "Torch,House,Barn,Table,MetalWorkshop,";
		allowedobjects += "Well,Bakery,BasicWorkplace,Kiln,OilPump";
		File.WriteAllText(pathLibrary.StreamDeckFile + ".out", allowedobjects.Replace(',','\n'));
	}

	void Start() {
		if (playerSettings.StreamDeck) {
			Export();
		}
		else {
			Destroy(gameObject);
		}		
	}

	void Update() {
		var filename=pathLibrary.StreamDeckFile + ".in";
		if (File.Exists(filename)) {
			// The stamp is updated even while the world is unfinished, so a request written during
			// loading is not acted on later.
			if (!lastchecktime.HasValue || File.GetLastWriteTime(filename) > lastchecktime.Value) {
				lastchecktime = File.GetLastWriteTime(filename);
				if (worldController.IsFinished) {
					string id=File.ReadAllText(filename).Trim();
					try {
						if (inputManager.currentAction != null) {
							inputManager.Cancel();
						}
						inputManager.SetAction<DoBuild>().SetType(objectTypeRepo.Get(id));
					} catch (Exception e) {
						Console.WriteLine(e);
					}
				}
			}
		}
	}
}
