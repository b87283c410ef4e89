/*
 * Picks the model variation and Y rotation of a connected decoration from which neighboring tiles
 * hold other decorations. On Start and OnDisable it fires ConnectedDecorationBuiltOrRemoved with
 * its position. Every subscribed decoration whose position is within squared distance 5 of that
 * event then reruns UpdateModel, so neighbors refresh one another. UpdateModel gets a Look from
 * the shared look processor, applies the last prefab for look.var and rotates by look.rot.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * Takes care of updateing the model of decoration objects based on their environment.
 **/

[Serializable]
public class ConnectedDecorationCC : BuildingCC<ConnectedDecorationInfo>, IFinalizationCallbackReceiver, IDeconstructable
{
	[NotNull] private ModelInfo modelInfo;
	[NotNull] private VoxelModel voxelModel;
	[NotNull] private FourWayLookProcessorConnectedDecoration lookProcessor;
	/// <summary>
	/// Last Look computed by UpdateModel.
	/// </summary>
	public FourWayLookProcessor<ConnectedDecorationCC>.Look look;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		modelInfo = injectionFastPath.ModelInfo(this);
		voxelModel = injectionFastPath.VoxelModel(this);
		lookProcessor = injectionFastPath.lookProcessorConnectedDecoration;
	}

	private void Start()
	{
		if (transform != null)
		{
			signalBus.Fire(new Signal.ConnectedDecorationBuiltOrRemoved(transform.position));
		}
		signalBus.Subscribe<Signal.ConnectedDecorationBuiltOrRemoved>(OnCDBuiltOrRemoved);
	}

	private void OnDestroy()
	{
		signalBus.TryUnsubscribe<Signal.ConnectedDecorationBuiltOrRemoved>(OnCDBuiltOrRemoved);
	}

	private void OnDisable()
	{
		if (transform != null)
		{
			signalBus.Fire(new Signal.ConnectedDecorationBuiltOrRemoved(transform.position));
		}
	}

	private void OnCDBuiltOrRemoved([NotNull] Signal.EventWithPosition rmr)
	{
		if (this != null && transform != null)
		{
			// Squared distance: an offset of (2,0,0) gives 4 and updates, while (2,0,1) gives 5
			// and is ignored.
			if ((rmr.position - transform.position).sqrMagnitude < 5f)
			{
				UpdateModel();
			}
		}
	}

	public void UpdateModel()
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
		look = lookProcessor.GetLook(this);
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

	/// <summary>
	/// Finalization also rebuilds the model.
	/// </summary>
	public void OnFinalize()
	{
		UpdateModel();
	}
}
