/*
 * Chooses the color and model variation of a claim building and announces border and color changes
 * on the signal bus. InjectFrom registers two callbacks with the next-frame manager. One fires
 * BordersChanged unless a ConstructionJobCC is attached, and the other runs GuessColor. GuessColor
 * copies the nearest other claim's color, or uses 0, and passes it to SetColor. SetColor stores
 * the color, marks it guessed, updates the meta prefab number and applies the matching model.
 * Loading and cloning also go through SetColor, so a color set that way is kept and the later
 * guess does nothing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * The claim controller takes care of coloring the claim object and choosing its model variation.
 * Notifies about changes of the borders and of the claim color.
 **/

[Serializable]
public class ClaimCC : BuildingCC<ClaimInfo>, IFinalizationCallbackReceiver, ICloneableBuilding
{
	[Inject,NotNull] private ModelInfo modelInfo;
	[Inject,NotNull,ItemNotNull] private List<ClaimCC> claims;
	[Inject,NotNull] private VoxelModel voxelModel;
	[InjectOptional, CanBeNull] private TransparencyManager transparencyManager;

	public int color;

	/// <summary>
	/// Set by both SetColor and GuessColor; once true, GuessColor returns early.
	/// </summary>
	public bool guessed;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		modelInfo = injectionFastPath.ModelInfo(this);
		claims = injectionFastPath.claims;
		voxelModel = injectionFastPath.VoxelModel(this);
		transparencyManager = injectionFastPath.transparencyManager;

		injectionFastPath.nextFrameManager.Register(() =>
		{
			// Unity's overloaded null check skips claims destroyed before the callback runs;
			// construction sites announce no borders.
			if (this != null && !gameObject.HasComponent<ConstructionJobCC>())
			{
				signalBus.Fire(new Signal.BordersChanged(this));
			}
		});

		injectionFastPath.nextFrameManager.Register(GuessColor);
	}

	public void SetColor(int _color)
	{
		var oldColor = color;
		color = _color;
		guessed = true;
		// Fires only on a real change outside construction, so reapplying the same color, as on
		// load, stays silent.
		if (color != oldColor && !gameObject.HasComponent<ConstructionJobCC>())
		{
			signalBus.Fire(new Signal.ClaimColorChanged(this));
		}

		if (this == null)
		{
			throw new NullReferenceException("this");
		}

		if (gameObject == null)
		{
			throw new NullReferenceException(nameof(gameObject));
		}

		if (gameObject.HasMeta())
		{
			gameObject.Meta().prefabNum = color;
		}
		
		// Each of the 5 colors needs its own variation; the model is still looked up below even
		// when fewer exist.
		if (modelInfo.Prefabs.Count < 5 && objectType.mod != null)
		{
			objectType.mod.LogError("Not enough model variations for claim object. (Needs to have one variation for each of the 5 colors.");
		}

		// The last prefab returned for the color index becomes the model.
		var model = modelInfo.GetPrefabs(color).Last().NN();
		voxelModel.Apply(model, modelInfo.MaterialID);

		// While under construction, the claim is shown at 0.3 transparency.
		if (gameObject.HasComponent<ConstructionJobCC>() && transparencyManager != null)
		{
			transparencyManager.MakeTransparent(gameObject, 0.3f, true);
		}
	}

	public void GuessColor()
	{
		if (this == null)
		{
			return;
		}
		
		if (!enabled)
		{
			return;
		}
		
		if (guessed)
		{
			return;
		}

		// Marked before SetColor, which also sets it, so a claim is guessed at most once.
		guessed = true;
		if (!type.IsOutpost)
		{
			// Copies the color of the closest claim by squared distance. The list may contain this
			// claim itself, which is skipped.
			var minClaimCC = claims.Where(c => c != this).OrderBy(c => c.NN().Dist2(this)).FirstOrDefault();
			if (minClaimCC != null)
			{
				SetColor(minClaimCC.color);
			}
			else
			{
				SetColor(0);
			}
		}
		else
		{
			SetColor(0);
		}
	}

	private void OnDestroy()
	{
		signalBus.Fire(new Signal.BordersChanged(this));
	}

	public void OnFinalize()
	{
		signalBus.Fire(new Signal.BordersChanged(this));
	}

	public override void OnAfterDeserialize()
	{
		base.OnAfterDeserialize();
		// Reapplies the saved color so the model and meta prefab number match it; this also marks
		// it guessed.
		SetColor(color);
	}

	public void CloneBuildingFrom([CanBeNull] GameObject f)
	{
		if (f != null)
		{
			var claim = f.GetComponent<ClaimCC>();
			if (claim != null)
			{
				SetColor(claim.color);
			}
		}
	}
}
