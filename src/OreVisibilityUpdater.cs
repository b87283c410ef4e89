/*
 * Keeps an object hidden until its tile is visible and at least one of the four adjacent tiles
 * exists without a mountain, then shows it and removes itself. Start checks once, then registers
 * Check with the EverySecondManager to repeat it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class OreVisibilityUpdater : MonoBehaviour
{
	[NotNull, Inject] public EverySecondManager everySecond;

	Tile tile;

	void Start()
	{
		tile = this.GetTile();
		if (ShouldBeVisible())
		{
			Check();
		}
		else
		{
			VisibilityUpdater.MakeInvisible(gameObject);
		}

		everySecond.Register(Check, gameObject, nameof(OreVisibilityUpdater));
	}

	void Check()
	{
		// The this check covers calls that arrive after the component was removed.
		if (this != null && ShouldBeVisible())
		{
			VisibilityUpdater.MakeVisible(gameObject);
			Destroy(this);
		}
	}

	bool ShouldBeVisible()
	{
		return tile != null && tile.visible && IsOnBorder();
	}

	bool Visible([CanBeNull] Tile t)
	{
		return t != null && !t.hasMountain;
	}

	bool IsOnBorder()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}

		if (!Visible(TileManager.Get(gameObject, +1, 0)))
		{
			if (!Visible(TileManager.Get(gameObject, -1, 0)))
			{
				if (!Visible(TileManager.Get(gameObject, 0, +1)))
				{
					if (!Visible(TileManager.Get(gameObject, 0, -1)))
					{
						return false;
					}
				}
			}
		}

		return true;
	}
}
