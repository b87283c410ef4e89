/*
 * Pushes the current PlayerSettings values into the running scene: post-processing, audio volumes,
 * cloud shadows, camera rotation speed, FPS display, UI scale, shadows, background running and
 * language. ApplyAll does the whole pass and runs on every GameSettingsChanged signal; at
 * injection it is also handed to NextFrameManager5. Scene objects that are injected optionally may
 * be absent, and each step skips whatever is missing. Several settings are read as bool through
 * Setting's conversion, which is true only when the value is 1.
 */
using System;
using Cinemachine;
using EntroPi;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 15, false)]
public class PlayerSettingsWatchdog : IDisposable, IInitializable
{
	public void Initialize()
	{
		this.signalBus.Subscribe<Signal.GameSettingsChanged>(new Action(this.ApplyAll), null);
	}

	public void Dispose()
	{
		this.signalBus.TryUnsubscribe<Signal.GameSettingsChanged>(new Action(this.ApplyAll), null);
	}

	[Inject]
	private void Init([NotNull] NextFrameManager5 nextFrameManager5)
	{
		nextFrameManager5.Register(new Action(this.ApplyAll));
	}

	/// <summary>
	/// Only ApplyShadows catches its own exceptions. An exception in any other step, such as
	/// ApplyUIScale finding no CanvasScaler, stops the rest of the pass, including the language
	/// step.
	/// </summary>
	public void ApplyAll()
	{
		this.ApplyPostProcessing();
		if (this.musicPlayer != null)
		{
			this.musicPlayer.SetVolume(this.s.Music.value);
		}
		if (this.ambienceInitialiser != null)
		{
			this.ambienceInitialiser.UpdateVolume();
		}
		if (ColonistAmbienceWatcher.instance != null)
		{
			ColonistAmbienceWatcher.instance.Update();
		}
		this.ApplyLight();
		this.ApplyCameraRotation();
		if (this.fpsDisplay != null)
		{
			this.fpsDisplay.gameObject.SetActive(this.s.FPS);
		}
		this.ApplyUIScale();
		this.ApplyShadows();
		// With PauseOnDefocus on, the application stops running while it lacks focus.
		Application.runInBackground = !this.s.PauseOnDefocus;
		this.diContainer.TryResolve<UserModRepo>();
		this.localization.ApplyLanguage(this.s);
	}

	private void ApplyCameraRotation()
	{
		CinemachineVirtualCamera[] cameras = UnityEngine.Object.FindObjectsOfType<CinemachineVirtualCamera>().NN("?");
		for (int i = 0; i < cameras.Length; i++)
		{
			CinemachineOrbitalTransposer transposer = cameras[i].GetCinemachineComponent<CinemachineOrbitalTransposer>();
			if (transposer != null)
			{
				// Speed grows with the square of the setting: 15 gives 180, 30 gives 720 and 5
				// gives 20.
				transposer.m_XAxis.m_MaxSpeed = 180f * Mathf.Pow(this.s.RotateSpeed.value / 15f, 2f);
			}
		}
	}

	private void ApplyUIScale()
	{
		if (this.canvas != null)
		{
			CanvasScaler canvasScaler = this.canvas.GetComponent<CanvasScaler>();
			if (canvasScaler == null)
			{
				throw new ArgumentNullException("canvasScaler");
			}
			Debug.Log(string.Format("Screen.currentResolution = {0}", Screen.currentResolution));
			Vector2 referenceResolution = canvasScaler.referenceResolution;
			// A smaller reference resolution makes the UI larger. UIScale 10 gives 1920x1080, 20
			// gives 960x540 (UI twice as big) and 5 gives 3840x2160.
			referenceResolution.x = 10f / this.s.UIScale.value * 1920f;
			referenceResolution.y = 10f / this.s.UIScale.value * 1080f;
			canvasScaler.referenceResolution = referenceResolution;
		}
	}

	private void ApplyLight()
	{
		// Clouds are toggled only when the DayNight result from Real() carries a CloudShadows
		// component.
		CloudShadows cloudShadows = this.dayNight.Real()?.gameObject.GetComponent<CloudShadows>();
		if (cloudShadows != null)
		{
			bool cloudsEnabled = this.s.Clouds;
			cloudShadows.SetEnabled(cloudsEnabled);
		}
	}

	private void ApplyPostProcessing()
	{
		if (this.cameraController == null)
		{
			return;
		}
		PostProcessLayer layer = this.cameraController.GetComponent<PostProcessLayer>();
		PostProcessProfile postProcessProfile = this.cameraController.GetComponent<PostProcessVolume>()?.profile;
		// The layer and the profile must both exist for antialiasing, AO, brightness, bloom and
		// depth of field, but the bevel effect below is applied either way.
		BevelShaderMB bevelShaderMB;
		if (postProcessProfile != null && layer != null)
		{
			this.ApplyAntiAliasing(layer);
			this.ApplyAO(postProcessProfile);
			this.ApplyBrightness(postProcessProfile);
			Bloom bloom = postProcessProfile.GetSetting<Bloom>();
			if (bloom != null && bloom.enabled != null)
			{
				bloom.enabled.value = this.s.Bloom;
			}
			if (this.cameraController != null)
			{
				this.cameraController.depthOfFieldEnabled = this.s.DepthOfField;
			}
		}
		bevelShaderMB = UnityEngine.Object.FindObjectOfType<BevelShaderMB>();
		if (bevelShaderMB != null)
		{
			bool isEnabled = this.s.Bevel;
			bevelShaderMB.SetEnabled(isEnabled);
		}
	}

	private void ApplyBrightness([NotNull] PostProcessProfile ppb)
	{
		ColorGrading setting = ppb.GetSetting<ColorGrading>();
		if (setting != null && setting.postExposure != null)
		{
			// Exposure is linear in the setting: 0 gives 0.5, 5 gives 1.0 and 10 gives 1.5.
			setting.postExposure.value = 0.1f * this.s.Brightness.value + 0.5f;
		}
	}

	private void ApplyAO([NotNull] PostProcessProfile ppb)
	{
		AmbientOcclusion setting = ppb.GetSetting<AmbientOcclusion>();
		if (setting == null)
		{
			return;
		}
		// 0 disables the effect, and 1 or 2 enable it at low or high quality. Any other value
		// leaves the effect as it was.
		switch (this.s.AO.value)
		{
		case 0:
			if (setting.enabled != null)
			{
				setting.enabled.value = false;
			}
			break;
		case 1:
			if (setting.enabled != null)
			{
				setting.enabled.value = true;
			}
			if (setting.quality != null)
			{
				setting.quality.value = AmbientOcclusionQuality.Low;
			}
			break;
		case 2:
			if (setting.enabled != null)
			{
				setting.enabled.value = true;
			}
			if (setting.quality != null)
			{
				setting.quality.value = AmbientOcclusionQuality.High;
			}
			break;
		}
	}

	private void ApplyAntiAliasing([NotNull] PostProcessLayer layer)
	{
		// Values outside 0 to 2 keep the layer's current mode.
		switch (this.s.Antialiasing.value)
		{
		case 0:
			layer.antialiasingMode = PostProcessLayer.Antialiasing.None;
			return;
		case 1:
			layer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
			return;
		case 2:
			layer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
			return;
		default:
			return;
		}
	}

	private void ApplyShadows()
	{
		try
		{
			Light[] componentsInChildren = this.gameObjectManager.GetComponentsInChildren<Light>();
			if (componentsInChildren == null)
			{
				throw new ArgumentNullException("componentsInChildren");
			}
			foreach (Light light in componentsInChildren)
			{
				if (light != null)
				{
					// 2 maps to soft shadows, 1 to hard shadows, and any other value to none.
					light.shadows = ((this.s.Shadows.value == 2) ? LightShadows.Soft : ((this.s.Shadows.value == 1) ? LightShadows.Hard : LightShadows.None));
				}
			}
		}
		catch (Exception ex)
		{
			// Logged rather than thrown, so the remaining steps of ApplyAll still run.
			Debug.LogException(new Exception("Error applying shadows", ex));
		}
	}

	[Inject]
	[NotNull]
	private PlayerSettings s;

	[Inject]
	[NotNull]
	private LocalizationRepo localization;

	[Inject]
	[NotNull]
	private GameObjectManager gameObjectManager;

	[Inject]
	[NotNull]
	private DiContainer diContainer;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[InjectOptional]
	private Canvas canvas;

	[InjectOptional]
	private FPSDisplay fpsDisplay;

	[InjectOptional]
	private MusicPlayer musicPlayer;

	[InjectOptional]
	private AmbienceInitialiser ambienceInitialiser;

	[InjectOptional]
	private DayNight dayNight;

	[InjectOptional]
	private CameraController cameraController;

	[InjectOptional]
	private MapInfo mapInfo;
}
