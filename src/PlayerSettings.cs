/*
 * Declares every player setting as a Setting field. Each field carries a category, a key, a
 * default, a type, a min/max range and an optional display formatter. Injection stores this object
 * and the container in statics, because the Language field's arrow callbacks sit in field
 * initializers and can only reach static members. A job queued for the next frame then resolves
 * the localization repo and fills in Language's range and display. AllSettings finds the settings
 * by reflection. ChangeLanguage steps through the available languages and refreshes the object
 * type strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;


[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short)63, false)]
public class PlayerSettings
{
	[NotNull]
	private static DiContainer diContainer;
	[NotNull]
	private static PlayerSettings instance;
	[NotNull]
	public readonly Setting Antialiasing = new Setting("Graphics", "AA", 2, Setting.SettingType.Number, 0, 2, (int x, string a, Localization b) => { switch (x) { case 1:  return "FXAA"; case 0:  return "Off"; default:  return "TAA"; } });
	[NotNull]
	public readonly Setting Bloom = new Setting("Graphics", "Bloom", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting DepthOfField = new Setting("Graphics", "DOF", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Bevel = new Setting("Graphics", "Bevel", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Fog = new Setting("Graphics", "Fog", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Lights = new Setting("Graphics", "Lights", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Brightness = new Setting("Graphics", "Brightness", 0, Setting.SettingType.Number, -15, 15, (int x, string a, Localization b) => "" + x / 10f);
	[NotNull]
	public readonly Setting AO = new Setting("Graphics", "AO", 2, Setting.SettingType.Number, 0, 2, (int x, string _, Localization l) => { switch (x) { case 1:  return l?.Get("Setting.AO.Medium"); case 0:  return l?.Get("Setting.AO.Off"); default:  return l?.Get("Setting.AO.High"); } });
	[NotNull]
	public readonly Setting FPS = new Setting("Graphics", "FPS", 0, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting UIScale = new Setting("Graphics", "UIScale", 10, Setting.SettingType.Number, 5, 12, (int x, string a, Localization b) => (x * 10) + "%");
	[NotNull]
	public readonly Setting HitAnimations = new Setting("Graphics", "Hit", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting ColorBlindMode = new Setting("Graphics", "ColorBlindMode", 0, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Shadows = new Setting("Graphics", "Shadows", 2, Setting.SettingType.Number, 0, 2, delegate (int x, string _, Localization l) { switch (x) { case 1: return l.Get("Setting.Shadows.Hard"); case 0: return l.Get("Setting.Shadows.Off"); default: return l.Get("Setting.Shadows.Soft"); } });

	[NotNull]
	public readonly Setting Music = new Setting("Audio", "Music", 8, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => (x * 10) + "%");
	[NotNull]
	public readonly Setting Ambience = new Setting("Audio", "Ambience", 10, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => (x * 10) + "%");
	[NotNull]
	public readonly Setting VoiceAmbience = new Setting("Audio", "VoiceAmbience", 10, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => (x * 10) + "%");
	[NotNull]
	public readonly Setting Sound = new Setting("Audio", "Sound", 10, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => (x * 10) + "%");
	/// <summary>
	/// Unlike the other audio sliders this one goes up to 15, which displays "150%".
	/// </summary>
	[NotNull]
	public readonly Setting WorkSound = new Setting("Audio", "WorkSound", 10, Setting.SettingType.Number, 0, 15, (int x, string a, Localization b) => (x * 10) + "%");

	[NotNull]
	public readonly Setting RightDrag = new Setting("Gameplay", "RightDrag", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting ZoomAnimation = new Setting("Gameplay", "ZoomAnimation", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting AssistMode = new Setting("Other", "AssistMode", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting ShowMarkers = new Setting("Gameplay", "ShowMarkers", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting RecommendationCount = new Setting("Gameplay", "RecommendationCount", 2, Setting.SettingType.Number, 1, 5, (int x, string a, Localization b) => "" + x);
	[NotNull]
	public readonly Setting BorderScroll = new Setting("Gameplay", "Scroll", 0, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting ScrollSpeed = new Setting("Gameplay", "ScrollSpeed", 7, Setting.SettingType.Number, 1, 15, (int x, string a, Localization b) => "x" + x);
	[NotNull]
	public readonly Setting RotateSpeed = new Setting("Gameplay", "RotateSpeed", 15, Setting.SettingType.Number, 1, 25, (int x, string a, Localization b) => "x" + x);

	[NotNull]
	public readonly Setting Clouds = new Setting("Graphics", "Clouds", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Weather = new Setting("Graphics", "Weather", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Autosave = new Setting("Other", "Autosave", 1, Setting.SettingType.Number, 0, 5, (int x, string a, Localization b) => x == 0 ? "off" : (3 * x) + "m");
	[NotNull]
	public readonly Setting Language = new Setting("Other", "Language", 0, Setting.SettingType.String, 0, 1, null, true, () => ChangeLanguage(-1), () => ChangeLanguage(+1));
	[NotNull]
	public readonly Setting Debug = new Setting("Other", "Debug", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Tooltips = new Setting("Other", "Tooltips", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting StreamDeck = new Setting("Other", "StreamDeck", 0, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting PauseOnDefocus = new Setting("Other", "PauseOnDefocus", 1, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting LocalizationHelp = new Setting("Other", "LocalizationHelp", 0, Setting.SettingType.Binary, 0, 1);
	[NotNull]
	public readonly Setting Surveys = new Setting("Other", "Surveys", 1, Setting.SettingType.Binary, 0, 1);

	[NotNull]
	[Inject]
	private LazyInject<LocalizationRepo> localizationRepo;

	[CanBeNull]
	private string LanguageDisplay(int arg1, [CanBeNull] string arg2, [CanBeNull] Localization arg3)
	{
		// arg2 is looked up as a key in allDicts, and that dictionary's "language" entry is shown;
		// an unknown key or missing entry shows "?".
		if (arg2 != null && this.localizationRepo.Value.NN("localizationRepo.Value").allDicts.ContainsKey(arg2))
		{
			var langs = this.localizationRepo.Value.NN("localizationRepo.Value").allDicts[arg2];
			
			if (langs != null && langs.ContainsKey("language"))
			{
				return langs["language"];
			}
		}

		return "?";
	}

	[Inject]
	private void Init([NotNull] DiContainer container, [NotNull] PlayerSettingsLoader a, [NotNull] NextFrameManager5 nextFrameManager5)
	{
		// Statics let ChangeLanguage, which must be static, reach this object and the container.
		instance = this;
		diContainer = container;
		// Deferred to the next frame so the localization repo is resolved later rather than during
		// this injection.
		nextFrameManager5.Register(
			() =>
			{
				this.LateInit(container);
			});
	}

	private void LateInit([NotNull] DiContainer container)
	{
		var localization = container.Resolve<LocalizationRepo>();
		if (localization == null)
		{
			throw new ArgumentNullException(nameof(localization));
		}

		// With 4 available languages the max becomes 3, so the language index covers the whole
		// list.
		Language.max = localization.AvailableLanguages.Count - 1;
		Language.display = this.LanguageDisplay;
	}

	[NotNull]
	public IEnumerable<Setting> AllSettings()
	{
		// Casts every public field to Setting, so any public field added here must be a Setting or
		// this will throw.
		return this.GetType().GetFields().Select(f => (Setting)f.GetValue(this));
	}

	private static void ChangeLanguage(int diff)
	{
		UnityEngine.Debug.Log($"ChangeLanguage diff = {diff}");
		if (diContainer == null)
			throw new NullReferenceException("diContainer");
		if (instance == null)
			throw new System.NullReferenceException("instance");

		var localization = diContainer.Resolve<LocalizationRepo>();
		if (localization == null)
		{
			throw new ArgumentNullException(nameof(localization));
		}

		var cur = instance.Language.valueString;
		UnityEngine.Debug.Log("cur = " + cur);
		// An unknown current value resets to the first language. A known one moves by diff and is
		// clamped: with 3 languages, index 2 plus 1 stays 2 and index 0 minus 1 stays 0.
		int pos = localization.AvailableLanguages.IndexOf(cur);
		if (pos != -1)
		{
			pos += diff;
			if (pos < 0)
			{
				pos = 0;
			}

			if (pos >= localization.AvailableLanguages.Count)
			{
				pos = localization.AvailableLanguages.Count - 1;
			}
		}
		else
		{
			// Default to first language
			pos = 0;
		}

		var newlanguage = localization.AvailableLanguages[pos];
		UnityEngine.Debug.Log("newlanguage = " + newlanguage);
		if (newlanguage == null)
		{
			throw new System.NullReferenceException("newlanguage");
		}
		instance.Language.Set(newlanguage);
		var objectTypeRepo = diContainer.Resolve<ObjectTypeRepo>();
		// Object type strings are rebuilt after the switch so their text follows the new language;
		// the repo may be absent.
		objectTypeRepo?.InitStrings();
	}
}
