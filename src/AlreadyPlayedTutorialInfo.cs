/*
 * Tracks whether the tutorial has been played by the presence of a marker file: the bool
 * conversion checks for it and SetAlreadyPlayedTutorial writes it once.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (byte) 63, false)]
public class AlreadyPlayedTutorialInfo
{
	[Inject]
	[NotNull]
	private PathLibrary pathLibrary;

	public static implicit operator bool([NotNull] AlreadyPlayedTutorialInfo a)
	{
		if (a == null)
		{
			throw new ArgumentNullException("a");
		}
		if (a.pathLibrary == null)
		{
			throw new NullReferenceException("a.pathLibrary");
		}
		return File.Exists(a.pathLibrary.AlreadyPlayedTutorialFile);
	}

	public void SetAlreadyPlayedTutorial()
	{
		if (!File.Exists(this.pathLibrary.AlreadyPlayedTutorialFile))
		{
			// WriteAllText does not create missing folders, so the directory comes first; only the
			// file's existence is ever checked, never its text.
			Directory.CreateDirectory(this.pathLibrary.Directory);
			File.WriteAllText(this.pathLibrary.AlreadyPlayedTutorialFile, "Yep");
		}
	}
}
