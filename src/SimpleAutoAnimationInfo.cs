/*
 * Configures SimpleAutoAnimationCC: how many frames it cycles, how many seconds each frame is held
 * and whether one pass ends in destruction.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation(DocumentationAttribute.EInfoType.General, "Information regarding the voxel model.")]
public class SimpleAutoAnimationInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(SimpleAutoAnimationCC);

	[Documentation(DocumentationAttribute.EInfoType.Unspecified, "Destroy after animation cycle.")]
	public bool DestroyAfterCycle;

	[Documentation(DocumentationAttribute.EInfoType.Unspecified, "Number of frames.")]
	public int Frames = 1;

	/// <summary>
	/// Example: 4 frames at 0.5 give a 2-second cycle.
	/// </summary>
	[Documentation(DocumentationAttribute.EInfoType.Unspecified, "time per Frame.")]
	public float TimePerFrame = 1;
}
