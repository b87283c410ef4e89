/*
 * Reads "name=value" lines from the settings file into PlayerSettings during injection. On each
 * GameSettingsChanged it writes every setting back and sends one analytics event per setting. Save
 * is subscribed only in Initialize, which Zenject runs after the inject method Load, so the Set
 * calls made while loading do not trigger a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;
using UnityEngine.CrashReportHandler;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class PlayerSettingsLoader : IInitializable, IDisposable
{
	[Inject]
	[NotNull]
	private readonly PlayerSettings playerSettings;

	[Inject]
	[NotNull]
	private readonly SignalBus signalBus;

	[Inject]
	[NotNull]
	private readonly PathLibrary pathLibrary;

	[Inject]
	private void Load()
	{
		if (File.Exists(pathLibrary.SettingsFile))
		{
			foreach (string line in File.ReadAllLines(pathLibrary.SettingsFile, Encoding.UTF8))
			{
				try
				{
					if (line != null && line.Contains("="))
					{
						// Only the text before the first '=' and between the first and second '='
						// is used, so "Music=7=x" gives name "Music" and value "7". Unknown names
						// are ignored but still go into the crash-report metadata. Two settings
						// sharing one name make SingleOrDefault throw, and the catch below logs
						// it.
						string name = line.Split(new char[] { '=' })[0];
						string value = line.Split(new char[] { '=' })[1].NN("?");
						playerSettings.AllSettings().SingleOrDefault((Setting s) => (s != null) && (s.name == name))?.Set(value);
						CrashReportHandler.SetUserMetadata("Setting: " + name, value);
					}
				}
				catch (Exception ex)
				{
					// A bad line is logged and skipped, so the setting it names stays at its
					// default.
					Debug.LogException(new ArgumentException("Error parsing settings line: " + line, ex));
				}
			}
			Debug.Log("Application.version = " + Application.version);
			Debug.Log("Loaded settings from " + pathLibrary.SettingsFile);
		}
		else
		{
			Debug.LogWarning("Settings not found.");
		}
	}

	/// <summary>
	/// Binary and Number settings export their integer; String settings export their text, or "?"
	/// while it is still unset.
	/// </summary>
	[NotNull]
	private string ToExport([NotNull] Setting s)
	{
		Setting.SettingType type = s.type;
		if (type == Setting.SettingType.Binary || type == Setting.SettingType.Number)
		{
			return s.value.ToString();
		}
		if (type != Setting.SettingType.String)
		{
			throw new Exception(string.Format("Invalid type {0}", s.type));
		}
		return s.valueString ?? "?";
	}

	private void Save()
	{
		// Builds one "name=value" line per non-null setting, joined with "\n", which is the format
		// Load reads back.
		string content = (from s in this.playerSettings.AllSettings().Where((Setting s) => s != null)
			select s.name + "=" + this.ToExport(s)).Cat("\n");
		// Creates the folder first so that the first write can succeed.
		Directory.CreateDirectory(this.pathLibrary.Directory);
		File.WriteAllText(this.pathLibrary.SettingsFile, content);
		try
		{
			foreach (Setting setting in this.playerSettings.AllSettings())
			{
				AnalyticsEvent.Custom("Settings." + setting.category + "." + setting.name, new Dictionary<string, object>
				{
					{ "value", setting.valueString }
				});
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	public void Initialize()
	{
		this.signalBus.Subscribe<Signal.GameSettingsChanged>(new Action(this.Save), null);
	}

	public void Dispose()
	{
		this.signalBus.TryUnsubscribe<Signal.GameSettingsChanged>(new Action(this.Save), null);
	}
}
