/*
 * Moves a crane hook towards a target height at a fixed speed each frame, then sets the hook's
 * local position and vertical scale from that height. Any good the crane is carrying is placed
 * just below the hook. The constructor sets the target to the top of the range.
 */
using JetBrains.Annotations;
using UnityEngine;

public class DepotCraneHook
{
	public DepotCraneHook([NotNull] GameObject hookObject, [NotNull] DepotCrane crane, float _heightSpan, float _height, float _heightMin)
	{
		this.gameObject = hookObject;
		this.crane = crane;
		this.heightSpan = _heightSpan;
		this.heightMin = _heightMin;
		this.height = _height;
		this.SetTargetHeightRelative(1f);
	}

	public void SetTargetHeightRelative(float f)
	{
		// Maps f, clamped to 0..1, onto the range that starts heightBias above heightMin. With
		// heightMin 0, heightBias 0, heightSpan 4 and f 0.5, the target is 2.
		this.targetHeight = this.heightMin + this.heightBias + (this.heightSpan - this.heightBias) * Mathf.Clamp01(f);
	}

	public void Update()
	{
		// Once the hook is within 0.05 of the target it snaps there, so a fixed step cannot keep
		// overshooting and jittering.
		if (Mathf.Abs(this.targetHeight - this.height) < 0.05f)
		{
			this.height = this.targetHeight;
		}
		else
		{
			this.height += Mathf.Sign(this.targetHeight - this.height) * this.maxspeed * Time.deltaTime;
		}
		// The scale shrinks as the hook rises and never goes below 0.2. With height 2, heightMin 0
		// and heightSpan 4, num is 0.5 and num2 is 2 - 0.1875 + 0.3 = 2.1125.
		float num = Mathf.Max(0.2f, 1f - (this.height - this.heightMin) / this.heightSpan);
		float num2 = this.height - num * 0.375f + 0.3f;
		if (this == null || this.gameObject == null)
		{
			return;
		}
		if (this.gameObject.transform != null)
		{
			this.gameObject.transform.localPosition = Vector3.up * num2;
			this.gameObject.transform.localScale = new Vector3(1.025f, num, 1.025f);
		}
		if (this.crane.goodBeingTransported != null && this.crane.goodBeingTransported.transform != null)
		{
			this.crane.goodBeingTransported.transform.position = this.gameObject.transform.position + Vector3.up * -0.33333334f;
		}
	}

	private float heightMin;

	private float heightSpan;

	private float height;

	private float speed;

	private float targetHeight;

	public float heightBias;

	private readonly DepotCrane crane;

	[NotNull]
	private readonly GameObject gameObject;

	private float maxspeed = 1f;
}
