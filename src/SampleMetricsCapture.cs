/*
 * Every ten minutes, counts frames over a ten-second window and sends the count with hardware and
 * display details as a Performance analytics event, logging any failure.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 1, false)]
public class SampleMetricsCapture : MonoBehaviour
{
	private void Start()
	{
		StartCoroutine(Routine());
	}

	private IEnumerator Routine()
	{
		while (true)
		{
			// The first sample comes ten minutes after Start.
			yield return new WaitForSeconds(600f);
			int frames = Time.frameCount;
			yield return new WaitForSeconds(10f);
			// Frames over 10 seconds equal average frames per second times 10, so 60 fps gives 600
			// for FPSx10.
			ReportSysInfo(Time.frameCount, frames);
		}
	}

	private static void ReportSysInfo(int frames2, int frames1)
	{
		try
		{
			AnalyticsEvent.Custom("Performance", new System.Collections.Generic.Dictionary<string, object>
			{
				{
					"FPSx10",
					frames2 - frames1
				},
				{
					"Resolution",
					Screen.currentResolution
				},
				{
					"Platform",
					Application.platform
				},
				{
					"GPU",
					SystemInfo.graphicsDeviceName
				},
				{
					"OS",
					SystemInfo.operatingSystem
				},
				{
					"CPUC",
					SystemInfo.processorCount
				},
				{
					"CPUFreq",
					SystemInfo.processorFrequency
				},
				{
					"MaxTextureSize",
					SystemInfo.maxTextureSize
				}
			});
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
