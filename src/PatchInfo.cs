/*
 * Provides the app version, or "?" when it is unset, and patch notes read lazily on first access
 * from Patchnotes.txt in streaming assets.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class PatchInfo
{
	private List<string> _Patchnotes;

	[NotNull]
	public static string Version => Application.version ?? "?";

	[NotNull]
	public List<string> Patchnotes
	{
		get
		{
			if (_Patchnotes == null)
			{
				string path = Path.Combine(Application.streamingAssetsPath ?? throw new ArgumentNullException("SAP"), "Patchnotes.txt");
				// Notes are split at each '¥', trimmed and reversed, so the last entry in the file
				// comes first.
				_Patchnotes = File.ReadAllText(path).Split('¥').Where((string e) => e != null).Select((string t) => t.Trim())
					.Reverse()
					.ToList();
			}
			return _Patchnotes;
		}
	}
}
