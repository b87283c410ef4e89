/*
 * Each frame, watches for the Screenshot button pressed with Control or Shift held. It saves a
 * capture to a path from PathLibrary and announces it on the SignalBus a frame later.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 63, false)]
public class ScreenShotWatchdog : MonoBehaviour
{
	private void Update()
	{
		if (!Input.GetButtonDown("Screenshot"))
		{
			return;
		}
		// Either modifier is enough; without one, the button press does nothing.
		if (!this.inputUtil.control() && !this.inputUtil.shift())
		{
			return;
		}
		string file = this.pathLibrary.GetScreenshotName();
		int previousQuality = QualitySettings.GetQualityLevel();
		// The callback restores the quality level and posts the message. The soft hyphen inserted
		// after each '/' lets the long path wrap in the message.
		this.nextFrameManager5.Register(delegate()
		{
			QualitySettings.SetQualityLevel(previousQuality, false);
			this.signalBus.Fire(new Signal.EventHappened(this.localization.Get("Message.Screenshot", new string[]
			{
				file.Replace("/", "/\u00AD")
			}), null, null, null, MessageInfo.EJingle.None, true), null);
		});
		Debug.Log("Screenshot written to " + file);
		// The quality level is switched before capture and restored a frame later.
		QualitySettings.SetQualityLevel(1, false);
		ScreenCapture.CaptureScreenshot(file);
	}

	[Inject]
	[NotNull]
	private PathLibrary pathLibrary;

	[Inject]
	[NotNull]
	private Localization localization;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[Inject]
	[NotNull]
	private InputUtil inputUtil;

	[Inject]
	[NotNull]
	private NextFrameManager5 nextFrameManager5;
}
