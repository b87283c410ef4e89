/*
 * Tracks the actors using a social building and plays its animation while at least one is present.
 * Register starts the animation for the first user, and Unregister stops it once no users remain.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

[System.Serializable]
public class SocialBuildingCC : BuildingCC<SocialBuildingInfo>, IDeconstructable {

	[NotNull] private List<ActorCC> currentUsers = new List<ActorCC>();
	[CanBeNull] private AnimationCC animation;

	private bool InUse {
		get { return currentUsers.Any(); }
	}

	void Start() {
		animation = GetComponent<AnimationCC>();
		// When the animation starts on its own, the reference is dropped, so Register and
		// Unregister leave it alone.
		if (animation != null && animation.type.AnimationAutoStart) {
			animation = null;
		}
	}

	public void Register([CanBeNull] ActorCC actor) {
		if (!InUse && animation != null) {
			animation.SetAnimation("AutoAnimation");
		}
		if (actor != null) {
			currentUsers.SafeAdd(actor);
		}
	}

	public void Unregister([CanBeNull] ActorCC actor) {
		if (actor != null) {
			currentUsers.SafeRemove(actor);
		}
		if (!InUse && animation != null) {
			animation.StopAnimation();
		}
	}

}
