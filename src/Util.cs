/*
 * Shared helpers: parsing comma-separated "count*name" recipe and recommendation strings, building
 * an HSV colour with alpha, and coroutines that fade a GameObject's CanvasGroup in or out. Recipe
 * strings are parsed once and cached in a static dictionary keyed by the raw string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

public static class Util
{
	public static int Priority([NotNull] IPriorityOwner o)
	{
		return o.GetPriority();
	}

	[NotNull]
	[ItemNotNull]
	[Pure]
	public static List<string> ParseRecipeString([CanBeNull] this string str)
	{
		if (str == null)
		{
			return new List<string>();
		}
		if (!bufferedRecipieStrings.ContainsKey(str))
		{
			bufferedRecipieStrings.Add(str, _ParseRecipieString(str).ToList<string>());
		}
		return bufferedRecipieStrings[str] ?? throw new ArgumentException("bre " + str);
	}

	[NotNull]
	[ItemNotNull]
	[Pure]
	private static IEnumerable<string> _ParseRecipieString([CanBeNull] string str)
	{
		if (str == null)
		{
			yield break;
		}
		foreach (string text in str.CommaSplit())
		{
			if (text.Contains("*"))
			{
				// Anything after a second '*' is ignored, and a count of zero or below yields
				// nothing.
				string[] split = text.Split(new char[]
				{
					'*'
				});
				string countString = split[0];
				if (countString == null)
				{
					throw new ArgumentNullException("countstring");
				}
				// Fractional counts round up: "1.5*wood" gives two "wood". float.Parse uses the
				// invariant culture.
				int count = Mathf.CeilToInt(float.Parse(countString, System.Globalization.CultureInfo.InvariantCulture));
				for (int i = 0; i < count; i++)
				{
					yield return split[1].NN("?");
				}
			}
			else
			{
				yield return text;
			}
		}
		yield break;
	}

	[NotNull]
	[Pure]
	public static IEnumerable<(string name, int count)> ParseRecommendationString([CanBeNull] this string str)
	{
		if (str == null)
		{
			yield break;
		}
		foreach (string text in str.CommaSplit())
		{
			if (text.Contains("*"))
			{
				string[] split = text.Split(new char[]
				{
					'*'
				});
				string countString = split[0];
				if (countString == null)
				{
					throw new ArgumentNullException("countstring");
				}
				// Counts here must be whole numbers and are parsed with the current culture.
				// "2*wood" gives ("wood", 2), and a bare "stone" gives ("stone", 1).
				int count = int.Parse(countString);
				yield return new ValueTuple<string, int>(split[1], count);
			}
			else
			{
				yield return new ValueTuple<string, int>(text, 1);
			}
		}
		yield break;
	}

	public static Color FromHSVA(float h, float s, float v, float a)
	{
		Color result = Color.HSVToRGB(h, s, v);
		result.a = a;
		return result;
	}

	[NotNull]
	public static IEnumerator FadeIn([NotNull] GameObject gameObject)
	{
		// Waits one frame before starting. Alpha then rises by 0.1 per frame from 0, so the fade
		// takes about ten frames, and it stops early if the CanvasGroup is destroyed.
		yield return null;
		if (gameObject == null)
		{
			throw new ArgumentNullException("gameObject");
		}
		CanvasGroup canvasGroup = ExtGameObjectComponents.AddSingleComponent<CanvasGroup>(gameObject);
		canvasGroup.alpha = 0f;
		for (;;)
		{
			if (canvasGroup == null)
			{
				break;
			}
			canvasGroup.alpha += 0.1f;
			if (canvasGroup.alpha >= 1f)
			{
				break;
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Starts from the group's current alpha with no initial wait and lowers it by 0.1 per frame.
	/// Once alpha reaches 0 it destroys the whole GameObject.
	/// </summary>
	public static IEnumerator FadeOut([NotNull] GameObject gameObject)
	{
		if (gameObject == null)
		{
			throw new ArgumentNullException("gameObject");
		}
		CanvasGroup canvasGroup = ExtGameObjectComponents.AddSingleComponent<CanvasGroup>(gameObject);
		for (;;)
		{
			if (gameObject == null)
			{
				break;
			}
			if (canvasGroup == null)
			{
				break;
			}
			canvasGroup.alpha -= 0.1f;
			if (canvasGroup.alpha <= 0f)
			{
				if (gameObject == null)
				{
					throw new NullReferenceException("gameObject");
				}
				if (gameObject.IsNotNull<GameObject>())
				{
					UnityEngine.Object.Destroy(gameObject);
				}
				break;
			}
			else
			{
				yield return null;
			}
		}
		yield break;
	}

	[NotNull]
	private static Dictionary<string, List<string>> bufferedRecipieStrings = new Dictionary<string, List<string>>();
}
