/*
 * Records a first-play flag as a marker file: the instance converts to true once the file exists,
 * and SetAlreadyPlayed creates the folder and file only when absent.
 */
using System.IO;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (byte) 63, false)]
public class AlreadyPlayedInfo
{
	[Inject]
	[NotNull]
	private PathLibrary pathLibrary;

	public static implicit operator bool([NotNull] AlreadyPlayedInfo a)
	{
		return File.Exists(a.pathLibrary.AlreadyPlayedFile);
	}

	public void SetAlreadyPlayed()
	{
		if (!File.Exists(this.pathLibrary.AlreadyPlayedFile))
		{
			Directory.CreateDirectory(this.pathLibrary.Directory);
			File.WriteAllText(this.pathLibrary.AlreadyPlayedFile, "Yep");
		}
	}
}
