/*
 * Builds the tip list once from localization keys TipOfTheDay.1 through TipOfTheDay.100, skipping
 * missing keys, so keys 1, 2 and 4 give three tips. Each tip is prefixed with the header text and
 * a space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class TipOfTheDayGenerator
{
	private TipOfTheDayGenerator([NotNull] Localization localization)
	{
		try
		{
			this.AllTips = Enumerable.ToList<string>(from e in (from i in Enumerable.Range(1, 100)
			select localization.SafeGet("TipOfTheDay." + i)).Where((string e) => e != null)
			select localization.Get("TipOfTheDay.Header", Array.Empty<string>()) + " " + e);
		}
		catch (Exception exception)
		{
			// On failure the list stays empty, and GetRandomTip returns its fixed text.
			Debug.LogException(exception);
		}
	}

	public string GetRandomTip()
	{
		if (!this.AllTips.Any<string>())
		{
			return "(To tips specified)";
		}
		return this.AllTips.Random<string>();
	}

	[NotNull]
	public readonly List<string> AllTips = new List<string>();
}
