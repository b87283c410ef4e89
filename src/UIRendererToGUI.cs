/*
 * Disables the camera at Start, then renders it by hand on each GUI repaint, layered by priority.
 */
using UnityEngine;

public class UIRendererToGUI : MonoBehaviour
{
	public Camera UICamera;

	public int priority;

	private void Start()
	{
		UICamera.enabled = false;
	}

	private void OnGUI()
	{
		GUI.depth = priority;
		if (Event.current != null && Event.current.type == EventType.Repaint && UICamera != null)
		{
			UICamera.RenderDontRestore();
		}
	}
}
