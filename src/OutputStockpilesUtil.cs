/*
 * Averages FillState over output stockpiles that have tiles; when there are none, it returns 1,
 * meaning full.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class OutputStockpilesUtil
{
	public static float Fulfillment([NotNull] IOutputStockpiles ios)
	{
		if (ios == null) throw new ArgumentNullException("ios");

		var outputStockpiles = ios.OutputStockpiles.Where(o => o != null && o.GetTiles().Any());

		return !outputStockpiles.Any() ? 1 : outputStockpiles.Average(o => o.FillState());
	}
}
