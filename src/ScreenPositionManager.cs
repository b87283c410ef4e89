/*
 * Keeps four saved camera views bound to the ScreenPosition 1 to 4 buttons: pressing one with
 * shift or control stores the current view, pressing it alone jumps back to it. A view is the
 * camera target's ground position, the zoom height target and the shared CameraRotationSync
 * rotation; Init overwrites all four slots with the current view.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, scene: 1)]
public class ScreenPositionManager : MonoBehaviour {
    [Inject] [NotNull] private CameraController cc;
    [Inject] [NotNull] private CameraTarget cameraTarget;
    [Inject] [NotNull] private InputUtil inputUtil;

    [NotNull] public ScreenState s1 = new ScreenState();
    [NotNull] public ScreenState s2 = new ScreenState();
    [NotNull] public ScreenState s3 = new ScreenState();
    [NotNull] public ScreenState s4 = new ScreenState();

    public void Update() {
        if (inputUtil == null) return;

        if (Input.GetButtonDown("ScreenPosition 1")) {
            if (inputUtil.shift() || inputUtil.control()) Save(ref s1);
            else Restore(s1);
        }

        if (Input.GetButtonDown("ScreenPosition 2")) {
            if (inputUtil.shift() || inputUtil.control()) Save(ref s2);
            else Restore(s2);
        }

        if (Input.GetButtonDown("ScreenPosition 3")) {
            if (inputUtil.shift() || inputUtil.control()) Save(ref s3);
            else Restore(s3);
        }

        if (Input.GetButtonDown("ScreenPosition 4")) {
            if (inputUtil.shift() || inputUtil.control()) Save(ref s4);
            else Restore(s4);
        }
    }

    public void Init() {
	    Save(ref s1);
		Save(ref s2);
		Save(ref s3);
		Save(ref s4);
	}


	/// <summary>
	/// Assigns a new ScreenState through ref instead of editing the slot; without a camera target
	/// transform the slot keeps its previous value.
	/// </summary>
	private void Save(ref ScreenState s) {
        if (cameraTarget != null && cameraTarget.transform != null) {
            s = new ScreenState {
                position = cameraTarget.transform.position.XZ(),
                height = cc.heighttarget,
                rotation = CameraRotationSync.rotation
            };
        }
    }

    private void Restore([CanBeNull] ScreenState s) {
        if (s == null) return;

        // position.y holds the world z coordinate that Save took through XZ().
        cameraTarget.Set(s.position.x, s.position.y);
        cc.height = s.height;
        // Both current and target height take the saved value before depth of field is recomputed.
        cc.heighttarget = s.height;
        cc.UpdateDoF();

        CameraRotationSync.rotation = s.rotation;
        // Besides the static value, every CameraRotationSync found in the scene is forced to the
        // saved angle.
        foreach (var c in FindObjectsOfType<CameraRotationSync>().NN())
            c.ForceUpdate(s.rotation);
    }

    public class ScreenState {
        public Vector2 position;
        public float height;
        public float rotation;
    }
}
