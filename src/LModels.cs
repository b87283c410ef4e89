/*
 * Loader that reads every object type's model prefabs, spread over frames with progress signals,
 * and logs a summary that lists the slow ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (byte) 3, true)]
public class LModels : ILoader
{
	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[Inject]
	[NotNull]
	private Localization localization;

	private bool loaded;

	public int Priority()
	{
		return 1;
	}

	public string PhaseName()
	{
		return "LoadingPhase.ModelGeneration";
	}

	public bool IsLoaded()
	{
		return this.loaded;
	}

	public IEnumerator Execute()
	{
		List<ObjectType> models = this.objectTypeRepo.All.ToList();
		double totaltime = 0.0;
		double deltatime = 0.0;
		string ret = "";
		foreach (ObjectType item in models)
		{
			int progress = Mathf.RoundToInt(100f * (float)models.IndexOf(item) / (float)models.Count);
			this.signalBus.Fire(new Signal.LoadingPhaseChanged(this.localization.Get("LoadingPhase.ModelGeneration", progress.ToString())), null);
			int tickCount = Environment.TickCount;
			int elapsed;
			try
			{
				// Only this read is timed; an exception is logged to the type's mod, if any, and
				// to Unity, and loading continues with the next type.
				_ = item.modelInfo.Prefabs;
			}
			catch (Exception ex)
			{
				item.mod?.LogError(ex.ToString());
				Debug.LogException(new Exception("Error loading model: " + item.name + " ", ex));
			}
			elapsed = Environment.TickCount - tickCount;
			totaltime += (double)elapsed;
			deltatime += (double)elapsed;
			// Types taking over 50 ms are listed in the summary.
			if (elapsed > 50)
			{
				ret += $"Loaded {item.name} in {elapsed}ms. {deltatime}\n";
			}
			// Yields a frame once more than 30 ms have piled up, e.g. three 12 ms types total 36
			// and trigger one yield.
			if (deltatime > 30.0)
			{
				yield return null;
				deltatime = 0.0;
			}
		}
		Debug.Log($"{models.Count} models loaded in {totaltime}ms:\n{ret}");
		this.loaded = true;
	}
}
