/*
 * Every frame, sets the slave's local X to the master's local X plus offset, keeping the slave's
 * own Y and Z.
 */
using JetBrains.Annotations;
using UnityEngine;

public class ScrollViewSync : MonoBehaviour
{
	[NotNull] public RectTransform master;
	[NotNull] public RectTransform slave;
	public float offset;

	private void Update()
	{
		slave.localPosition = new Vector3(master.localPosition.x + offset, slave.localPosition.y, slave.localPosition.z);
	}
}
