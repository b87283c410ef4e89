/*
 * Draws a text label beside the mouse cursor with IMGUI, using a copy of the UIRepo damage-popup
 * style. Other code sets the text and toggles the warning color. Init copies the style, picks the
 * highlight color, loads a rounded-rectangle texture and starts the component disabled. Without a
 * UIRepo the style stays null and nothing is drawn.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class ZoneBuildingSizePreview : MonoBehaviour {
	[CanBeNull]
	[Inject(Optional = true)]
	UIRepo uiRepo;

	[NotNull]
	public string text = "0x0";

	GUIStyle? style;
	Texture tex;
	Color textColor;

	[Inject]
	void Init() {
		if(uiRepo != null) {
			style = new GUIStyle(uiRepo.StyleDamagePopup);
			textColor = uiRepo.colorHighlighted;
			SetWarning(false);
		}

		tex = IconTextureBuffer.Get("Rectangle-Rounded");
		// A missing texture stops initialization with an exception.
		if(tex == null) {
			throw new System.NullReferenceException("tex");
		}

		bool val = false;
		this.SetEnabled(in val);
	}

	public void SetWarning(bool warning) {
		if(uiRepo != null && style != null) {
			textColor = warning ? uiRepo.ColorWarning : uiRepo.colorHighlighted;
			style.normal.NN("style.normal").textColor = textColor;
		}
	}

	void OnGUI() {
		if(this == null) {
			throw new System.NullReferenceException("this");
		}

		if(transform == null) {
			throw new System.NullReferenceException("transform");
		}

		if(Camera.main != null && style != null) {
			// Places the label 50 px right of the cursor and 20 px above it. Screen y is flipped
			// because mouse input counts from the bottom and GUI counts from the top.
			Rect r = new Rect(new Vector2(Input.mousePosition.x + 50, Screen.height - Input.mousePosition.y - 20), Vector2.one * 100);
			// The font scales with screen width; for example, 1920 / 50 = 38.4 rounds to 38.
			style.fontSize = Mathf.RoundToInt(Screen.width / 50f);

			GUI.color = textColor;
			GUI.Label(r, text, style);
		}
	}
}
