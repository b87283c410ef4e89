/*
 * Keeps a conveyor belt's voxel model and its moving-belt effect in step with how the belt links
 * to its neighbours. Injection caches the look processor, model data and frame scheduler, and
 * subscribes to belt-built signals. Start clones the effect object as a child and defers
 * UpdateModel to the next frame. UpdateModel asks the look processor for the current variant and
 * swaps in the matching prefab when there is more than one model. It then defers
 * SetupConveyorEffect by another frame, which sizes and places the effect for that variant. A
 * nearby belt being built queues another UpdateModel, and OnDestroy drops the subscription.
 */
using System;
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;

[NotAffectedByConstructionJob]
public class ConveyorBeltModelUpdaterCC : BuildingCC<ConveyorBeltModelUpdaterInfo>, IFinalizationCallbackReceiver, IDeconstructable {

	[NotNull]
	private TwoWayLookProcessorCB lookProcessor;
	[NotNull]
	private ModelInfo modelInfo;
	[NotNull]
	private VoxelModel voxelModel;
	[NotNull]
	private TransparencyManager transparencyManager;
	[NotNull]
	private NextFrameManager nextFrameManager;

	public GameObject conveyorEffect;
	public TwoWayLookProcessor<ConveyorBeltCC>.Look lookvar;

	public override void InjectFrom(InjectionFastPath injectionFastPath) {
		base.InjectFrom(injectionFastPath);
		lookProcessor = injectionFastPath.lookProcessorCB;
		modelInfo = injectionFastPath.ModelInfo(this);
		voxelModel = injectionFastPath.VoxelModel(this);
		// Only the transparency manager is checked here, because OnFinalize uses it without any
		// null test.
		if (injectionFastPath.transparencyManager == null) throw new NullReferenceException("injectionFastPath.transparencyManager");
		transparencyManager = injectionFastPath.transparencyManager;
		nextFrameManager = injectionFastPath.nextFrameManager;
		signalBus.Subscribe<Signal.ConveyorBeltBuilt>(OnBuilt, null);
	}

	public void Start() {
		// type.Effect is loaded as a Resources path and cloned, so each belt owns its own effect
		// object.
		conveyorEffect = Instantiate(Resources.Load<GameObject>(type.Effect));
		if (conveyorEffect == null) throw new NullReferenceException(nameof(conveyorEffect));
		ExtGameObjectComponents.SetParent(conveyorEffect, gameObject, true);
		if (conveyorEffect.transform != null) {
			conveyorEffect.transform.localRotation = Quaternion.identity;
		}
		nextFrameManager.Register(UpdateModel);
	}

	public void OnFinalize() {
		UpdateModel();
		transparencyManager.MakeTransparent(gameObject, 1f, false);
	}

	private void UpdateModel() {
		// this == null uses Unity's destroyed-object comparison, so a callback queued before the
		// belt was destroyed exits quietly.
		if (this == null || transform == null || lookProcessor == null || modelInfo == null || voxelModel == null) return;
		lookvar = lookProcessor.GetLook(this);
		// With a single model there is nothing to swap and only the effect is refreshed; otherwise
		// the last prefab listed for the variant is applied.
		if (modelInfo.ModelCount > 1) {
			voxelModel.Apply(ExtGameObjectComponents.NN(modelInfo.GetPrefabs(lookvar.var).Last(), "?"), modelInfo.MaterialID);
		}
		// The effect is set up a frame after the model is applied, and the lambda reads the field
		// lookvar when it runs, not when it is queued.
		nextFrameManager.Register(() => SetupConveyorEffect(lookvar));
	}

	private void SetupConveyorEffect(TwoWayLookProcessor<ConveyorBeltCC>.Look look) {
		if (this == null || conveyorEffect == null || conveyorEffect.transform == null) return;

		var belt = GetComponent<ConveyorBeltCC>();
		// On sloped belts (height difference above 0.01), variants 4 and up are shifted down by
		// two: variant 4 is placed as case 2 and variant 5 as case 3.
		if (belt != null && belt.type.HeightDiff > 0.01f && look.var >= 4) {
			look.var -= 2;
		}

		conveyorEffect.SetActive(true);
		conveyorEffect.transform.localPosition = Vector3.zero;
		// If a parent is inactive the effect stays inactive in the hierarchy, so it is left at the
		// local origin and not sized.
		if (!conveyorEffect.activeInHierarchy) return;

		// Variant 0 hides the effect. Variants 1 and 2 shorten it to three quarters along z and
		// shift it 0.125 back or forward. Variant 3 fills the tile, and 4 and 5 use other lengths
		// and offsets. Any other value keeps the current scale with the effect at the local
		// origin.
		switch (look.var) {
			case 0:
				conveyorEffect.SetActive(false);
				break;
			case 1:
				PlaceEffect(new Vector3(1f, 1f, 0.75f), new Vector3(0f, type.Height, -0.125f));
				break;
			case 2:
				PlaceEffect(new Vector3(1f, 1f, 0.75f), new Vector3(0f, type.Height, 0.125f));
				break;
			case 3:
				PlaceEffect(Vector3.one, Vector3.up * type.Height);
				break;
			case 4:
				PlaceEffect(new Vector3(1f, 1f, 0.9166667f), new Vector3(0f, type.Height, 0.20833333f));
				break;
			case 5:
				PlaceEffect(new Vector3(1f, 1f, 1.1666666f), new Vector3(0f, type.Height, 0.083333336f));
				break;
		}
	}

	private void PlaceEffect(Vector3 scale, Vector3 position) {
		conveyorEffect.transform.localScale = scale;
		conveyorEffect.transform.localPosition = position;
	}

	private void OnBuilt([NotNull] Signal.ConveyorBeltBuilt obj) {
		// Only belts within distance 5 by ExtGameObject.Dist2 trigger a refresh, queued for the
		// next frame.
		if (obj != null && obj.belt != null && obj.belt.gameObject != null && this != null && ExtGameObject.Dist2(obj.belt, this) < 5f) {
			nextFrameManager.Register(UpdateModel);
		}
	}

	private void OnDestroy() {
		if (signalBus != null) {
			signalBus.TryUnsubscribe<Signal.ConveyorBeltBuilt>(OnBuilt, null);
		}
	}
}
