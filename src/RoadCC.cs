/*
 * Road controller that picks its mesh variant and yaw from neighbouring roads. Start subscribes to
 * RoadBuiltOrRemoved, which rebuilds at once, and to BuildingPlaced, which rebuilds next frame. It
 * then fires RoadBuiltOrRemoved itself so nearby roads refresh. OnDisable fires it again and
 * OnDestroy unsubscribes. UpdateModel asks the look processor for a look, applies that variant's
 * last prefab and the look's yaw, fades roads under construction and refreshes the tile's navmesh.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Road controller component.
/// </summary>
[System.Serializable]
public class RoadCC : BuildingCC<RoadInfo>, IFinalizationCallbackReceiver, IDeconstructable
{
	// We don't need to set these fields in the game files.
	[NotNull]
	private ModelInfo modelInfo;

	[NotNull]
	private VoxelModel voxelModel;

	[NotNull]
	private FourWayLookProcessorRoad lookProcessor;

	[NotNull]
	private NextFrameManager nextFrameManager;

	[CanBeNull]
	private TransparencyManager transparencyManager;

	public FourWayLookProcessor<RoadCC>.Look look;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		modelInfo = injectionFastPath.ModelInfo(this);
		voxelModel = injectionFastPath.VoxelModel(this);
		lookProcessor = injectionFastPath.lookProcessorRoad;
		transparencyManager = injectionFastPath.transparencyManager;
		nextFrameManager = injectionFastPath.nextFrameManager;
	}

	/// <summary>
	/// Unity callback method
	/// </summary>
	private void Start()
	{
		// The road hears its own announcement too (distance 0), so this also builds its own model.
		signalBus.Subscribe<Signal.RoadBuiltOrRemoved>(OnRoadBuiltOrRemovedDirect);
		signalBus.Subscribe<Signal.BuildingPlaced>(OnRoadBuiltOrRemovedDelayed);
		if (transform != null)
		{
			signalBus.Fire(new Signal.RoadBuiltOrRemoved(transform.position));
		}
	}

	/// <summary>
	/// Unity callback method
	/// </summary>
	private void OnDestroy()
	{
		signalBus.TryUnsubscribe<Signal.RoadBuiltOrRemoved>(OnRoadBuiltOrRemovedDirect);
		signalBus.TryUnsubscribe<Signal.BuildingPlaced>(OnRoadBuiltOrRemovedDelayed);
	}

	private void OnDisable()
	{
		if (transform != null)
		{
			// Lets roads within range recompute their looks when this one goes away.
			signalBus.Fire(new Signal.RoadBuiltOrRemoved(transform.position));
		}
	}

	private void OnRoadBuiltOrRemovedDirect([NotNull] Signal.EventWithPosition rmr)
	{
		OnRoadBuiltOrRemoved(rmr, false);
	}

	private void OnRoadBuiltOrRemovedDelayed([NotNull] Signal.EventWithPosition rmr)
	{
		OnRoadBuiltOrRemoved(rmr, true);
	}

	private void OnRoadBuiltOrRemoved([NotNull] Signal.EventWithPosition rmr, bool delayed)
	{
		if (this != null && transform != null)
		{
			// sqrMagnitude under 5 means closer than about 2.24 units. Roads one tile away (sqr
			// 1), diagonal (2) and two tiles straight (4) react; three tiles away (9) do not.
			if ((rmr.position - transform.position).sqrMagnitude < 5f)
			{
				if (delayed)
				{
					nextFrameManager.Register(UpdateModel);
				}
				else
				{
					UpdateModel();
				}
			}
		}
	}

	/// <summary>
	/// Update the road material and rotation by calling the lookProcessor.
	/// </summary>
	public void UpdateModel()
	{
		if (this == null || gameObject == null)
		{
			return;
		}

		var meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer == null)
			throw new ArgumentNullException(nameof(meshRenderer));
		meshRenderer.enabled = true;


		look = lookProcessor.GetLook(this);

		// look.var picks the prefab list, and its last entry is used.
		var pf = modelInfo.GetPrefabs(look.var).Last();
		if (pf == null)
			throw new ArgumentNullException(nameof(pf));
		if (transform == null)
			throw new NullReferenceException(nameof(transform));
		// Only yaw is set; any other local rotation is reset to zero.
		transform.localRotation = Quaternion.Euler(0, look.rot, 0);
		voxelModel.Apply(pf, modelInfo.MaterialID);
		// Roads still under construction are drawn at 0.3 through the TransparencyManager, if one
		// was injected.
		if (gameObject.UnderConstruction() && transparencyManager != null)
		{
			transparencyManager.MakeTransparent(gameObject, 0.3f, true);
		}

		// Nothing is refreshed when the road has no tile.
		this.GetTile()?.UpdateNavMesh();
	}

	public void OnFinalize()
	{
		// The first model update after finalization is deferred to the next frame.
		nextFrameManager.Register(UpdateModel);
	}
}
