/*
 * Drives the main menu. At injection it sets up the music volume, crash-report metadata and the
 * resume button. A game starts either by loading the latest save or by applying skirmish settings
 * to globalInfo and loading the game loader scene. Both paths fade in the loading screen first and
 * fire a clear-world request before loading, and analytics events are sent along the way with
 * their failures only logged.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, 2, false)]
public class MainMenuController : MonoBehaviour
{
	[CanBeNull]
	public CanvasGroup loadingscreen;

	[CanBeNull]
	public AudioSource musicSource;

	[CanBeNull]
	public SkirmishSettingsScreen skirmishSettingsScreen;

	[Inject]
	[NotNull]
	private SkirmishSettings skirmishSettings;

	[Inject]
	[NotNull]
	private ScenarioRepo scenarioRepo;

	[Inject]
	[NotNull]
	private ZenjectSceneLoader sceneLoader;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[Inject]
	[NotNull]
	private GlobalInfo globalInfo;

	[Inject]
	[NotNull]
	private PlayerSettings settings;

	[Inject]
	[NotNull]
	private NormalSaver saver;

	public WelmeraButton resumeButton;

	[Inject]
	private void Init([NotNull] EverySecondManager everySecondManager)
	{
		globalInfo.Reset();
		UpdateVolume();
		// Volume is re-read every second, so changes to the music setting take effect while the
		// menu is open.
		everySecondManager.Register(UpdateVolume, base.gameObject, "MMC.UpdateVolume");
		CrashReportHandler.SetUserMetadata("Demo", DemoState.DEMO ? "Yes" : "No");
		CrashReportHandler.SetUserMetadata("Editor", "No");
		// With no save file to resume, the resume button is shown disabled.
		if (resumeButton != null && saver.GetLatestSaveFile() == null)
		{
			resumeButton.SetButtonEnabled(value: false);
		}
	}

	private void UpdateVolume()
	{
		if (musicSource != null)
		{
			// Music plays at a tenth of the setting, so a setting of 0.5 gives volume 0.05.
			musicSource.volume = 0.1f * settings.Music.value;
		}
	}

	private void LogStart([NotNull] string eventName, [NotNull] string type)
	{
		// Analytics failures are logged and swallowed so they never block starting a game.
		try
		{
			AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
			{
				{ "type", type }
			});
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	public void ResumeGame()
	{
		LogStart("Start", "Resume");
		WelmeraThreadDispatcher.Register(FadeOutResume());
	}

	public void StartMap()
	{
		if (skirmishSettingsScreen != null)
		{
			skirmishSettingsScreen.ActivatePanel();
		}
	}

	public void PlayOneBigMap()
	{
		skirmishSettings.ApplyScenario(scenarioRepo.Get("AllTheBiomes"));
		StartActualMap(skirmishSettings, GlobalInfo.GameType.SingleMap, "BigMap");
	}

	public void StartActualMap([NotNull] SkirmishSettings _skirmishSettings, GlobalInfo.GameType gameType, [NotNull] string type, int tutorialNum = 0)
	{
		if (_skirmishSettings == null)
		{
			throw new ArgumentNullException("_skirmishSettings");
		}
		globalInfo.Apply(_skirmishSettings);
		// Any previously selected loadout is cleared.
		globalInfo.SelectedLoadout = null;
		globalInfo.gameType = gameType;
		globalInfo.tutorialNum = tutorialNum;
		LogStart("Start", type);
		try
		{
			// Sends the chosen modifier names, combined with "," by Cat; any exception here is
			// only logged.
			LogStart("MapSettings", _skirmishSettings.modifiers.Select((MapModifierInfo m) => m.name).Cat(","));
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		WelmeraThreadDispatcher.Register(FadeOutMap());
	}

	public void Quit()
	{
		Application.Quit();
	}

	[NotNull]
	public IEnumerator FadeOut()
	{
		if (loadingscreen != null)
		{
			loadingscreen.gameObject.SetActive(value: true);
		}
		// Alpha rises by 0.025 per frame, so the fade takes about 40 frames; the loop stops just
		// under 1, which is why alpha is set to 1 afterwards.
		for (float alpha = 0f; alpha < 1f; alpha += 0.025f)
		{
			if (loadingscreen != null)
			{
				loadingscreen.alpha = alpha;
			}
			yield return null;
		}
		if (loadingscreen != null)
		{
			loadingscreen.alpha = 1f;
		}
	}

	[NotNull]
	private IEnumerator FadeOutResume()
	{
		string lastFile = saver.GetLatestSaveFile();
		// Without a save file nothing happens: there is no fade and no load.
		if (lastFile != null)
		{
			IEnumerator fadeout = FadeOut();
			while (fadeout.MoveNext())
			{
				yield return null;
			}
			signalBus.Fire<Signal.ClearWorldRequest>(null);
			saver.Load(lastFile);
		}
	}

	private IEnumerator FadeOutMap()
	{
		IEnumerator fadeout = FadeOut();
		while (fadeout.MoveNext())
		{
			yield return null;
		}
		signalBus.Fire<Signal.ClearWorldRequest>(null);
		// Bindings are buffered before the scene load so SetupContainer can attach them to the
		// game loader's container.
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.GameLoader, LoadSceneMode.Single, SetupContainer);
	}

	private void SetupContainer([NotNull] DiContainer Container)
	{
		CodeReflectionBinder.AttachSharedBindings(Container);
	}
}
