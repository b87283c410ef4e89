/*
 * Each Toggle flips the active state of this panel's GameObject and, when a button is assigned,
 * turns that button's RectTransform a half turn about Z.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class PanelToggler : MonoBehaviour
{
	public GameObject button;

	public void Toggle()
	{
		if (this == null) throw new NullReferenceException("this");
		if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
		gameObject.SetActive(!gameObject.activeSelf);
		if (button != null && button.transform != null)
		{
			var rectTransform = button.transform.GetComponent<RectTransform>();
			if (rectTransform == null) throw new NullReferenceException(nameof(rectTransform));

			// Adding 180 degrees to the current Z angle means two toggles bring the button back to
			// its starting rotation.
			var rot = rectTransform.rotation.eulerAngles.z + 180.0f;
			rectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, rot);
		}
	}
}
