/*
 * Tracks a farm field's water level, kept between 0 and 1, and switches its voxel model between
 * two animation frames when the level crosses the need-water threshold. The info class binds this
 * scenery type to the controller.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[DocumentationAttribute("A Farm land.", DocumentationAttribute.EInfoType.Scenery)]
public class FarmLandInfo : ComponentInfo
{
	public override Type InstantiationType
	{
		get
		{
			return typeof(FarmLandCC);
		}
	}
}

[Serializable]
public class FarmLandCC : WorldObjectController<FarmLandInfo>
{
	[Inject]
	[NotNull]
	private VoxelModel voxelModel;

	[SerializeField]
	public float water;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		this.voxelModel = injectionFastPath.VoxelModel(this);
	}

	public float GetWater()
	{
		return this.water;
	}

	public bool NeedsWater
	{
		get
		{
			return this.water < 0.25f;
		}
	}

	/// <summary>
	/// Between 0.25 and 0.5 a field can still be watered without needing it.
	/// </summary>
	public bool CanBeWatered
	{
		get
		{
			return this.water <= 0.5f;
		}
	}

	public void AddWater(float f)
	{
		// The frame is set only on a threshold crossing: from 0.2, adding 0.1 gives 0.3,
		// NeedsWater turns false and frame 1 is set; adding another 0.1 changes nothing visible.
		bool prev = this.NeedsWater;
		this.water = Mathf.Clamp01(this.water + f);
		if (this.NeedsWater != prev)
		{
			this.voxelModel.SetAnimationFrame(this.NeedsWater ? 0 : 1, this.objectType.modelInfo, null);
		}
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		// Adding zero water after loading clamps the value; the model is then set to the frame
		// matching the need threshold.
		this.AddWater(0f);
		this.voxelModel.SetAnimationFrame(this.NeedsWater ? 0 : 1, this.objectType.modelInfo, null);
	}
}
