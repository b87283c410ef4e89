/*
 * Shows how many warning flag spawners are active and lets the player step through them. The count
 * is set at injection and refreshed on each WarningFlagSpawnedOrRemoved signal.
 */
using UnityEngine;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using Zenject;

public class WarningCountUpdater : MonoBehaviour, IInitializable, System.IDisposable {
	[Inject] [NotNull] private WarningFlagSpawnerList spawnerList;
	[Inject] [NotNull] private CameraTarget cameraTarget;
	[Inject] [NotNull] private SelectionController selectionController;
	[Inject] [NotNull] private SignalBus signalBus;

	private TextMeshProUGUI text;

	private string GetText() {
		return spawnerList.Count(s => s != null && s.active && s.gameObject != null).ToString();
	}

	[Inject]
	private void Init() {
		text = GetComponentInChildren<TextMeshProUGUI>();
		if (text == null) throw new System.ArgumentNullException(nameof(text));
		text.text = GetText();
	}

	/// <summary>
	/// Only active spawners with a live game object are passed to FollowNext. Whatever it returns
	/// gets selected, and nothing happens when there are none.
	/// </summary>
	public void Cycle() {
		var elements = spawnerList.Where(s => s != null && s.active).Select(s => s.gameObject).Where(e => e != null);
		if (elements.Any()) {
			var target = cameraTarget.FollowNext(elements);
			if (target != null) selectionController.SelectObject(target);
		}
	}

	[Inject]
	public void Initialize() {
		signalBus.Subscribe<Signal.WarningFlagSpawnedOrRemoved>(UpdateText);
	}

	private void UpdateText() {
		// Skips the update if the component has already been destroyed when the signal arrives.
		if (this != null && text != null) text.text = GetText();
	}

	public void Dispose() {
		signalBus.TryUnsubscribe<Signal.WarningFlagSpawnedOrRemoved>(UpdateText);
	}
}
