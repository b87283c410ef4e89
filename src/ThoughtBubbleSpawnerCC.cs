/*
 * Shows an icon in a speech bubble above an actor. A periodic callback picks the icon: first a
 * queued icon from a fail or crit signal for this actor, otherwise the icon of a randomly chosen
 * critical need. Picking one enables the component so OnGUI draws the bubble, fading it in while a
 * warning is set and out after, then disabling itself at zero alpha.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ThoughtBubbleSpawnerCC : MonoBehaviour, IInitializable, System.IDisposable {
	[CanBeNull] private string warning;
	/// <summary>
	/// Keeps the last icon so it can still be drawn while the bubble fades out after warning is
	/// cleared.
	/// </summary>
	[CanBeNull] private string lastwarning;
	private ActorCC actor;
	float alpha;
	private float probability = 0.25f;
	private string enqueued;

	[Inject, NotNull] private PlayerSettings playerSettings;
	[Inject, NotNull] private EverySecondSecondManager everyFifthSecond;
	[Inject, NotNull] private SignalBus signalBus;

	[Inject]
	void Init() {
		everyFifthSecond.Register(Check, gameObject, "ThoughtBubbleSpawner");
		actor = GetComponent<ActorCC>();
	}

	public void EnQueue([CanBeNull] string icon) {
		enqueued = icon;
	}
	
	private void Check() {
		// Unity's overloaded equality is true once the object is destroyed, so the callback stops
		// there.
		if (this == null) return;
		warning = null;
		if (actor != null) {
			// A queued icon takes priority over needs and is consumed, so it is shown for one tick
			// only.
			if (enqueued != null) {
				warning = enqueued;
				enqueued = null;
			} else {
				foreach (var need in actor.needCollection.needs) {
					// Each critical need gets its own 25% roll, and a later winner overwrites an
					// earlier one.
					if (need.IsCritical && Random.value < probability) {
						warning = need.needtype.icon;
					} 
				}
			}
		}

		if (warning != null) {
			enabled = true;
		}
	}

	private void OnGUI() {
		if (Camera.main != null && this != null && transform != null && InputManager.UIActive) {
			if (warning != null) {
				lastwarning = warning;
				// At 2 per second, a full fade in or out takes half a second.
				alpha += 2 * Time.deltaTime;
				if (alpha > 1) alpha = 1;
			}
			else {
				alpha -= 2f * Time.deltaTime;
				if (alpha < 0) alpha = 0f;
			}

			if (alpha > 0) {
				Vector2 vector2 = Camera.main.WorldToScreenPoint(transform.position + 1f * Vector3.up);
				GUI.depth = 10;
				// With a width of 1600 and UIScale 10, 1600/40*1.25*10/10 gives a 50 px bubble,
				// and the icon is then 50/1.25 = 40 px.
				float scale = Screen.width / 40f * 1.25f * playerSettings.UIScale.value/10;
				GUI.DrawTexture(new Rect(vector2.x - scale / 2 + 2*scale/6, Screen.height - vector2.y - scale, scale, scale), IconTextureBuffer.Get("speechbubble"), ScaleMode.ScaleToFit, true, alpha, UIRepo.COLORSELECTED, 0, 0);
				scale /= 1.25f;
				GUI.DrawTexture(new Rect(vector2.x - scale / 2 + 2*scale/5, Screen.height - vector2.y - scale - scale/5, scale, scale), IconTextureBuffer.Get(lastwarning), ScaleMode.ScaleToFit, true, alpha, UIRepo.COLORIMPOSSIBLE, 0, 0);
			} else {
				// Disabling the component stops OnGUI calls until Check enables it again.
				enabled = false;
			}
		}
	}

	public void Initialize() {
		signalBus.Subscribe<Signal.FailEvent>(OnFail);
		signalBus.Subscribe<Signal.CritEvent>(OnCrit);
	}

	private void OnFail([NotNull]Signal.FailEvent obj) {
		if (obj.actor == actor) EnQueue("Facepalm");
	}

	private void OnCrit([NotNull]Signal.CritEvent obj) {
		if (obj.actor == actor) EnQueue("Happy");
	}

	public void Dispose() {
		signalBus.TryUnsubscribe<Signal.FailEvent>(OnFail);
		signalBus.TryUnsubscribe<Signal.CritEvent>(OnCrit);
	}
}
