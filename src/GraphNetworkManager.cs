/*
 * Breadth-first search over GraphNode connections. It splits nodes into connected networks and
 * finds shortest paths by hop count. Both searches stop after 99 levels of neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class GraphNetworkManager<T>
{
	[NotNull]
	public List<List<GraphNode<T>>> GetNetworks([NotNull] IEnumerable<GraphNode<T>> allNodes)
	{
		if (allNodes == null)
		{
			throw new ArgumentNullException("allNodes");
		}
		List<GraphNode<T>> networkNodes = allNodes.ToList<GraphNode<T>>();
		List<List<GraphNode<T>>> networks = new List<List<GraphNode<T>>>();
		// Repeatedly takes the first remaining node, gathers everything reachable from it, and
		// removes those nodes. Each pass therefore yields one network until no nodes remain.
		while (networkNodes.Any<GraphNode<T>>())
		{
			List<GraphNode<T>> network = this.GetNetwork(networkNodes.ElementAt(0).NN("?"));
			networkNodes.RemoveAll(network);
			networks.Add(network);
		}
		return networks;
	}

	[NotNull]
	public List<GraphNode<T>> GetNetwork([NotNull] GraphNode<T> from)
	{
		if (from == null)
		{
			throw new ArgumentNullException("from");
		}
		List<GraphNode<T>> ret = new List<GraphNode<T>>();
		IEnumerable<GraphNode<T>> next = new GraphNode<T>[]
		{
			from
		};
		// Adds one hop level per pass. Nodes more than 98 hops from the start are not collected.
		for (int i = 1; i < 100; i++)
		{
			ret.AddRange(next);
			next = (from n in next
			where n != null
			from c in n.GetConnectedNodes()
			where !ret.Contains(c)
			select c).Distinct<GraphNode<T>>().ToList<GraphNode<T>>();
			if (!next.Any<GraphNode<T>>())
			{
				break;
			}
		}
		return ret;
	}

	[CanBeNull]
	public IEnumerable<GraphNode<T>> GetPath([NotNull] GraphNode<T> from, [NotNull] GraphNode<T> to)
	{
		if (from == null)
		{
			throw new ArgumentNullException("from");
		}
		if (to == null)
		{
			throw new ArgumentNullException("to");
		}
		// A path from a node to itself is that node alone.
		if (from == to)
		{
			return new GraphNode<T>[]
			{
				from
			};
		}
		// Stores each reached node's hop distance from the start. A node already in the dictionary
		// is not revisited.
		Dictionary<GraphNode<T>, int> scores = new Dictionary<GraphNode<T>, int>();
		IEnumerable<GraphNode<T>> next = new GraphNode<T>[]
		{
			from
		};
		scores.Add(from, 0);
		for (int i = 1; i < 100; i++)
		{
			next = (from n in next
			where n != null
			from c in n.GetConnectedNodes()
			where !scores.Keys.Contains(c)
			select c).ToList<GraphNode<T>>();
			if (!next.Any<GraphNode<T>>())
			{
				break;
			}
			foreach (GraphNode<T> graphNode in next.Distinct<GraphNode<T>>())
			{
				scores.Add(graphNode, i);
			}
			// Returns as soon as the target is reached. If the target is unreachable, or more than
			// 99 hops away, the method returns null.
			if (next.Contains(to))
			{
				return GraphNetworkManager<T>.ResolvePath(from, to, scores);
			}
		}
		return null;
	}

	[NotNull]
	private static IEnumerable<GraphNode<T>> ResolvePath([NotNull] GraphNode<T> from, [NotNull] GraphNode<T> to, [NotNull] Dictionary<GraphNode<T>, int> scores)
	{
		if (from == null)
		{
			throw new ArgumentNullException("from");
		}
		if (to == null)
		{
			throw new ArgumentNullException("to");
		}
		if (scores == null)
		{
			throw new ArgumentNullException("scores");
		}
		List<GraphNode<T>> o = new List<GraphNode<T>>
		{
			to
		};
		for (int distance = scores[to] - 1; distance >= 0; distance--)
		{
			// Walks back from the target, at each step taking a neighbour one hop closer to the
			// start. Neighbours that have no score are skipped.
			o.Add(o.Last<GraphNode<T>>().NN("?").GetConnectedNodes().NN("?").First((GraphNode<T> n) => n != null && scores.ContainsKey(n) && scores[n] == distance));
		}
		o.Reverse();
		return o;
	}
}
