/*
 * Builds the file and folder paths the game reads and writes. Most paths sit under Unity's
 * persistent data folder and are recomputed on each access. SchemeFile and ModdingAPI come from
 * the streaming assets folder instead. The cache name helpers join an object type and a variation
 * number, and the screenshot and diorama helpers look for the first free numbered file name.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63, false)]
public class PathLibrary
{
	[NotNull]
	public string Directory => Application.persistentDataPath ?? throw new NullReferenceException("Application.persistentDataPath");

	[NotNull]
	public string StreamDeckFile => Path.Combine(this.Directory, "streamdeck.info");

	[NotNull]
	public string SettingsFile => Path.Combine(this.Directory, "settings.ini");

	[NotNull]
	public string CompletedTutorialsFile => Path.Combine(this.Directory, "CompletedTutorials.dat");

	[NotNull]
	public string TemplateFile => Path.Combine(this.Directory, "LocalizationTemplate.txt");

	[NotNull]
	public string GraphFile => Path.Combine(this.Directory, "Graph");

	[NotNull]
	public string ModBase => Path.Combine(this.Directory, "MyMods");

	[NotNull]
	private string IconFileBase => Path.Combine(this.Directory, "IconCache");

	[NotNull]
	private string ModelCacheFileBase => Path.Combine(this.Directory, "ModelCache");

	[NotNull]
	public string AlreadyPlayedFile => Path.Combine(this.Directory, "AlreadyPlayed.txt");

	[NotNull]
	public string AlreadyPlayedTutorialFile => Path.Combine(this.Directory, "AlreadyPlayedTutorial.txt");

	[NotNull]
	public string SchemeFile => Path.Combine(Application.streamingAssetsPath.NN("?"), "info.xsd");

	[NotNull]
	public string ModdingAPI => Path.Combine(Application.streamingAssetsPath.NN("?"), "ModdingAPI.md");

	[NotNull]
	public string GetCachedIconName([NotNull] ObjectType type, int variation)
	{
		// Type "Tree" with variation 2 maps to IconCache/Tree_2.png.
		return Path.Combine(IconFileBase, type.name + "_" + variation + ".png");
	}

	[NotNull]
	public string GetCachedModelTextureName([NotNull] string type, int variation)
	{
		return Path.Combine(ModelCacheFileBase, type + "_" + variation + ".png");
	}

	[NotNull]
	public string GetCachedModelMeshName([NotNull] string type, int variation)
	{
		// Shares the texture's folder and base name and differs only in the extension, so each
		// texture/mesh pair lines up by name.
		return Path.Combine(ModelCacheFileBase, type + "_" + variation + ".dat");
	}

	[NotNull]
	public string GetScreenshotName()
	{
		// Probes screenshot1.png, screenshot2.png and so on; if the first two exist it returns
		// screenshot3.png. Nothing is created here, so two calls made before saving return the
		// same name.
		var i = 1;

		while (File.Exists(Directory + "/screenshot" + i + ".png")) i++;

		return Directory + "/screenshot" + i + ".png";
	}

	[NotNull]
	public string GetDioramaName()
	{
		// Same probing as GetScreenshotName, using numbered diorama files with the .xml extension.
		var i = 1;

		while (File.Exists(Directory + "/diorama" + i + ".xml")) i++;

		return Directory + "/diorama" + i + ".xml";
	}
}
