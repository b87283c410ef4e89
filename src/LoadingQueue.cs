/*
 * Finds every registered ILoader and runs them as one coroutine in ascending Priority order,
 * skipping those already loaded and announcing and timing each phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (byte) 63, false)]
public class LoadingQueue
{
	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[Inject]
	[NotNull]
	private DiContainer diContainer;

	[Inject]
	[NotNull]
	private Localization localization;

	[NotNull]
	public IEnumerator Execute()
	{
		// Only the first instance resolved for each loader contract is used; the query is
		// deferred, so resolving happens when it is sorted after the yield.
		IEnumerable<ILoader> loaders = from c in diContainer.AllContracts.NN("AllContracts")
			select c.Type into t
			where typeof(ILoader).IsAssignableFrom(t)
			select diContainer.ResolveAll(t).NN("?")[0] as ILoader;
		yield return null;
		List<ILoader> loaderSequenceSorted = (from e in loaders
			where e != null
			orderby e.Priority()
			select e).ToList();
		foreach (ILoader sortedLoader in loaderSequenceSorted)
		{
			if (sortedLoader.IsLoaded())
			{
				Debug.Log("Skipping " + sortedLoader.PhaseName() + ".");
				continue;
			}
			float ts = Time.realtimeSinceStartup;
			// Each phase is announced with progress 0 before its loader reports progress of its
			// own.
			signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get(sortedLoader.PhaseName(), "0")), null);
			using (new SampleTimer(sortedLoader.PhaseName()))
			{
				IEnumerator taskExecute = sortedLoader.Execute();
				// Yields one frame per step of the loader's enumerator; a loader that returns null
				// finishes at once.
				while (taskExecute != null && taskExecute.MoveNext())
				{
					yield return null;
				}
			}
			float time = Time.realtimeSinceStartup;
			Debug.Log("Loaded " + sortedLoader.PhaseName() + " in " + Mathf.Round((time - ts) * 1000f) + "ms");
		}
	}
}
