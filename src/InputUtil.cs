/*
 * Thin wrappers over Unity's Input for modifier keys, mouse buttons, quantity multipliers and
 * screen bounds.
 */
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, scene: 63)]
public class InputUtil
{
	[Inject]
	private PlayerSettings settings;

	public bool anyModifier()
	{
		return this.shift() || this.control() || this.alt();
	}

	public bool shift()
	{
		return UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);
	}

	public bool control()
	{
		return UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl);
	}

	public bool alt()
	{
		return UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt);
	}

	public bool selmod()
	{
		return UnityEngine.Input.GetMouseButton(0);
	}

	public bool dragmod()
	{
		// Camera drag uses the right button (1) when the RightDrag setting is on, and the middle
		// button (2) otherwise.
		return UnityEngine.Input.GetMouseButton(settings.RightDrag ? 1 : 2);
	}

	public int QuantityModifier()
	{
		int q = 1;

		// The multipliers stack, so holding both buttons gives 50.
		if (UnityEngine.Input.GetButton("Mod *5")) q *= 5;
		if (UnityEngine.Input.GetButton("Mod *10")) q *= 10;

		return q;
	}

	public bool MouseOnScreen()
	{
		// The upper bounds are exclusive, so x equal to Screen.width counts as off-screen.
		return UnityEngine.Input.mousePosition.x >= 0 &&
			UnityEngine.Input.mousePosition.x < Screen.width &&
			UnityEngine.Input.mousePosition.y >= 0 &&
			UnityEngine.Input.mousePosition.y < Screen.height;
	}

	public bool RightClick()
	{
		// Releasing the left button while Control is held also counts as a right click.
		return UnityEngine.Input.GetMouseButtonUp(1) || (UnityEngine.Input.GetMouseButtonUp(0) && control());
	}
}
