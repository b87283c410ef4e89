/*
 * Colors tiles for the decoration overlay: half-transparent hue 0.3 where a decoration reaches the
 * tile, hue 0 elsewhere, and transparent when there is no tile.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, prefab:"ui/DecorationColorOverlay", scene: 63 - Bind.SceneLoader)]
public class DecorationColorOverlay : AbstractOverlay
{
	[Inject, NotNull] private DecorationEvaluator evaluator;

	private Color ColorLow, ColorHigh;

	[Inject]
	private void Init()
	{
		ColorLow    = Util.FromHSVA(0.0f, 0.5f, 1.0f, 0.5f);
		ColorHigh   = Util.FromHSVA(0.3f, 0.5f, 1.0f, 0.5f);
	}

	private Color ColorFunction([CanBeNull] Tile t)
	{
		if (t == null)
		{
			return UIRepo.TRANSPARENT;
		}

		// True if decoratoin is in range.
		return evaluator.HasDecoration(t) ? ColorHigh : ColorLow;
	}

	public void Activate()
	{
		Activate(ColorFunction);
	}
}
