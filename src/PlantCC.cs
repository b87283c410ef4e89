/*
 * Grows a plant from 0 to 1 in equal steps whose count comes from the model's build frames. After
 * dependencies are copied from the fast path, the current growth is applied to the model, and on
 * the next frame GrowthProcess is registered with everyFifthSecondManager unless the plant is
 * grown. Each call adds to growthProgress, and reaching 1 runs Grow, which adds one step, uses
 * water from farm land, fires a smoke signal and rescales the model and collider. Full growth
 * unregisters the periodic callback.
 */
using System;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Serializable]
public class PlantCC : WorldObjectController<PlantInfo>
{

	public float growth;

	[Inject, NotNull] private ModelInfo modelInfo;
	[Inject, NotNull] private VoxelModel voxelModel;
	[Inject, NotNull] private EveryFifthSecondManager everyFifthSecondManager;
	[Inject, NotNull] private SignalBus signalBus;
	[InjectOptional] private DayNight dayNight;

	public override void InjectFrom(InjectionFastPath injectionFastPath) {
			modelInfo = injectionFastPath.ModelInfo(this);
			voxelModel = injectionFastPath.VoxelModel(this);
			everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
			signalBus = injectionFastPath.signalBus;
			dayNight = injectionFastPath.dayNight;
			UpdateGrowth();

			injectionFastPath.nextFrameManager.Register(() => {
				if (growth < 1 && this != null) {
					everyFifthSecondManager.Register(GrowthProcess, gameObject, "GrowthProcess");
				}
			});

			boxCollider = GetComponent<BoxCollider>();
			if (boxCollider != null) {
				boxColliderSize = boxCollider.size;
			}
	}

	public float growthProgress;

	/// <summary>
	/// Growth step count, at least 1, e.g. BuildFrames 5 gives 4 steps of 0.25 each.
	/// </summary>
	private int NumberOfGrowthStates => Mathf.Max(1, modelInfo.BuildFrames - 1);

	private BoxCollider boxCollider;
	private Vector3 boxColliderSize;

	public bool IsGrown => growth > 0.9f;

	/// <summary>
	/// Adds the partial step in progress, e.g. growth 0.5, growthProgress 0.4 and 4 steps give 0.6.
	/// </summary>
	public float ExtrapolatedGrowth => growth + growthProgress / NumberOfGrowthStates;

	private void UpdateGrowth() {
		voxelModel.SetBuildProgress(growth, 0);
		if (boxCollider != null) {
			boxCollider.size = boxColliderSize * growth;
		}
	}

	private void GrowthProcess() {
		if (this != null) {
			// Adds GrowthRate times 5 divided by the seconds per step, plus up to 10% random, e.g.
			// rate 1, GrowTime 60 and 4 steps add about 0.33 to 0.37, so a step takes three calls.
			growthProgress +=
				GrowthRate() *
				5 / (type.GrowTime / NumberOfGrowthStates) *
				(1 + Random.value * 0.1f);
			if (growthProgress >= 1) {
				Grow(1);
			}
		}
	}

	public float GrowthRate() {
        if (dayNight == null) {
            return type.GrowthRateDay;
        }

		return dayNight.IsDayTime ? type.GrowthRateDay : type.GrowthRateNight;
    }

	public void Grow(int num = 1, bool spawnParticles = true) {
		growthProgress = 0;

		var tile = this.GetTile();

		var farmtile = tile?.farmLand;
		// Farm land with no water blocks the step, and since growthProgress was already reset the
		// accumulation starts over.
		if (farmtile && farmtile.GetWater() <= 0) {
			return;
		}

		var growAmount = (float) num / NumberOfGrowthStates;

		growth = Mathf.Clamp01(growth + growAmount);

		if (farmtile) {
			// Water used equals the growth added, e.g. 0.25 per step with 4 steps.
			farmtile.AddWater(-growAmount);
		}

		if (spawnParticles) {
			signalBus.Fire(new SmokeCloudEvent((Vector3) this.GetTile(), 0, "PlantCloud"));
		}

		// Pins growth at 1 and stops the periodic callback before the model is updated.
		if (growth >= 1) {
			FinishGrowth();
		}

		UpdateGrowth();
	}

	private void FinishGrowth() {
		if (this == null) {
			throw new NullReferenceException("this");
		}

		if (gameObject == null) {
			throw new NullReferenceException("gameObject");
		}

		everyFifthSecondManager.Unregister(gameObject, "GrowthProcess");

		growth = 1;
	}

}
