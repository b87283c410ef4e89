/*
 * Chooses a power line's model and rotation from neighboring power lines. Start registers
 * UpdateModel with the next-frame manager and fires PowerLineBuilt, and OnDisable fires it again.
 * Each line subscribed between Initialize and Dispose reruns UpdateModel on that signal. So every
 * line rebuilds, not only its neighbors. OnFinalize rebuilds as well.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * Takes care of updateing the model of power line objects based on their environment.
 **/

// ReSharper disable once MemberCanBeInternal
[Serializable]
public class PowerLineCC : BuildingCC<PowerLineInfo>, IFinalizationCallbackReceiver, IInitializable, IDisposable, IDeconstructable
{
	[Inject,NotNull] private ModelInfo modelInfo;
	[Inject,NotNull] private VoxelModel voxelModel;
	[Inject,NotNull] private FourWayLookProcessorPowerLine lookProcessor;
	[Inject,NotNull] private NextFrameManager nextFrameManager;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		modelInfo = injectionFastPath.ModelInfo(this);
		voxelModel = injectionFastPath.VoxelModel(this);
		lookProcessor = injectionFastPath.lookProcessorPowerLine;
		nextFrameManager = injectionFastPath.nextFrameManager;
	}

	private void OnDisable()
	{
		// Notify the power lines about the change.
		if (signalBus != null)
		{
			signalBus.Fire<Signal.PowerLineBuilt>();
		}
	}

	private void Start()
	{
		// Initial updating of model.
		nextFrameManager.Register(UpdateModel);
		signalBus.Fire<Signal.PowerLineBuilt>();
	}

	private void UpdateModel()
	{
		if (this == null || gameObject == null)
		{
			return;
		}

		var meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			throw new ArgumentNullException(nameof(meshRenderer));
		}

		meshRenderer.enabled = true;
		// The look is kept only locally, unlike ConnectedDecorationCC.
		var look = lookProcessor.GetLook(this);
		var model = modelInfo.GetPrefabs(look.var).Last();
		if (model == null)
		{
			throw new ArgumentNullException("pf");
		}

		if (transform == null)
		{
			throw new NullReferenceException(nameof(transform));
		}
		transform.localRotation = Quaternion.Euler(0, look.rot, 0);
		voxelModel.Apply(model, modelInfo.MaterialID);
	}

	#region Signal interface implementations
	public void OnFinalize()
	{
		UpdateModel();
	}

	public void Initialize()
	{
		signalBus.Subscribe<Signal.PowerLineBuilt>(UpdateModel);
	}

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.PowerLineBuilt>(UpdateModel);
	}
	#endregion
}
