/*
 * Builds and caches every route from a starting client through the graph of logistics targets.
 * Routes are computed lazily by a LookupGenerator on the first request for each client. The cache
 * is cleared when a world-clear or path-invalidation signal arrives. Initialize creates the
 * generator, so it must run before GetPathsStartingFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class LogisticsSystem : IInitializable, IDisposable
{
	[NotNull, Inject, ItemNotNull] public List<ILogisticsClient> logisticsClients;
	[NotNull] [Inject] SignalBus signalBus;

	[NotNull, ItemCanBeNull]
	public IEnumerable<Tuple<ILogisticsClient, ILogisticsClient>> GetLinks()
	{
		// Yields one tuple per directed edge from a client to each of its targets.
		foreach (var from in logisticsClients)
		foreach (var to in from.GetLogisticsTargets())
			yield return Tuple.Create(from, to);
	}

	void ResetPaths()
	{
		PathsStartingFrom.Clear();
	}

	[NotNull]
	[ItemNotNull]
	public List<LogisticsPath> GetPathsStartingFrom([NotNull] ILogisticsClient from)
	{
		return PathsStartingFrom.Get(from);
	}

	[NotNull]
	List<LogisticsPath> _GetPathsStartingFrom(ILogisticsClient from)
	{
		if (from == default)
		{
			throw new NullReferenceException(nameof(from));
		}

		// Grows paths breadth-first, starting from the one-hop paths and extending them for at
		// most 20 rounds. For edges A→B and B→C, the first pass gives [A,B], round one adds
		// [A,B,C], and round two adds nothing because no new node is reached.
		var paths = new List<LogisticsPath>();

		foreach (var to in from.GetLogisticsTargets().NotNull())
		{
			paths.Add(new LogisticsPath(from, to));
		}

		for (var i = 0; i < 20; i++)
		{
			var subpaths = FindSubsequentPaths(from, paths);

			if (subpaths.Count == 0) break;

			// Logs when the 20th round still finds extensions, and growth stops there anyway.
			if (i >= 19)
			{
				Debug.LogException(new Exception("Exceeded 20 hops in path generation."));
			}

			// Append the next hop to all paths met thus far.
			paths.AddRange(subpaths);
		}

		return paths;
	}

	[NotNull]
	static List<LogisticsPath> FindSubsequentPaths([NotNull] ILogisticsClient startNode,
		[NotNull] List<LogisticsPath> existing)
	{
		// A node is never extended to if an existing path already ends there, which also stops
		// cycles. Two paths built within the same round can still end at the same node.
		var paths = new List<LogisticsPath>();
		foreach (var path in existing)
		{
			if (path == null)
			{
				throw new NullReferenceException(nameof(path));
			}

			foreach (var pathoutput in path.To().GetLogisticsTargets())
			{
				if (pathoutput == null) continue;
				if (pathoutput == startNode) continue; // Loop routes that come back to the originating is a definitely a mistake or really bad.
				if (existing.Any(p => p != default && p.To() == pathoutput)) continue; // Endless loops are bad too.
				paths.Add(new LogisticsPath(path, pathoutput));
			}
		}

		return paths;
	}

	public void Initialize()
	{
		// Created here rather than at the field, so a lookup before Initialize would meet a null
		// generator.
		PathsStartingFrom = new LookupGenerator<ILogisticsClient, List<LogisticsPath>>(_GetPathsStartingFrom);
		signalBus.Subscribe<Signal.ClearWorldRequest>(ResetPaths);
		signalBus.Subscribe<Signal.InvalidateLogisticsPaths>(ResetPaths);
	}

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(ResetPaths);
		signalBus.TryUnsubscribe<Signal.InvalidateLogisticsPaths>(ResetPaths);
	}

	[NotNull] LookupGenerator<ILogisticsClient, List<LogisticsPath>> PathsStartingFrom;
}
