using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// The rail graph: one node per placed track piece, linked to the pieces it meets. A link needs both
/// pieces to point at each other's tile. A semaphore makes its tile one-way: trains may pass only
/// from its back to its front. Ways are found by the DijkstraSolver over these nodes.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class TrackNetworkManager : DijkstraSolver<TrackNode>
{
    [NotNull] public readonly Dictionary<TrackCC, TrackNode> trackNodes = new Dictionary<TrackCC, TrackNode>();

    [Inject] [NotNull] [ItemNotNull] private List<SemaphoreCC> semaphores;
    [Inject] [NotNull] private NextFrameManager nextFrameManager;

    public override List<TrackNode> GetNodes() => trackNodes.Values.ToList();

    public void Register([NotNull] TrackCC track)
    {
        if (track == null) throw new ArgumentNullException(nameof(track));
        if (!trackNodes.ContainsKey(track)) trackNodes.Add(track, new TrackNode(track));
        Relink(new[] {track.GetTile()});
    }

    public void Unregister([NotNull] TrackCC track)
    {
        if (!trackNodes.TryGetValue(track, out var node)) return;
        trackNodes.Remove(track);
        foreach (var n in trackNodes.Values) n.connectedNodes.Remove(node);
    }

    /// <summary>
    /// Links around the semaphore are redone now and again a frame later, when a destroyed
    /// semaphore has left the collection.
    /// </summary>
    public void CheckSemaphore([NotNull] SemaphoreCC semaphore)
    {
        var tiles = new[] {semaphore.GetTile(), semaphore.frontTile?.tile, semaphore.backTile?.tile};
        Relink(tiles);
        nextFrameManager.Register(() => Relink(tiles));
    }

    /// <summary>
    /// A way from start to end that passes via; the filter can rule out nodes. Null when a piece is
    /// not in the network or no way exists.
    /// </summary>
    [CanBeNull]
    public List<TrackCC> FindWay([CanBeNull] TrackCC start, [CanBeNull] TrackCC end, [CanBeNull] TrackCC via, [CanBeNull] Func<TrackNode, bool> usable = null)
    {
        if (start == null || end == null || !trackNodes.TryGetValue(start, out var from) || !trackNodes.TryGetValue(end, out var to))
            return null;
        var nvia = via != null && trackNodes.TryGetValue(via, out var v) ? v : null;
        return FindWay(from, to, nvia, usable)?.Select(n => n.track).ToList();
    }

    /// <summary>
    /// Redoes the links in both directions between every node on the given tiles and the nodes on
    /// the tiles its piece points at; no other pair can be linked.
    /// </summary>
    private void Relink([NotNull] IEnumerable<Tile> tiles)
    {
        var set = tiles.Where(t => t != null).ToList();
        var nodes = trackNodes.Values.Where(n => n.track != null).ToList();
        foreach (var a in nodes.Where(n => set.Contains(n.track.GetTile())))
        {
            var near = a.track.ConnectedTiles.ToList();
            foreach (var b in nodes.Where(n => n != a && near.Contains(n.track.GetTile())))
            {
                SetLink(a, b, Connected(a.track, b.track));
                SetLink(b, a, Connected(b.track, a.track));
            }
        }
    }

    private static void SetLink([NotNull] TrackNode from, [NotNull] TrackNode to, bool linked)
    {
        if (!linked) from.connectedNodes.Remove(to);
        else if (!from.connectedNodes.Contains(to)) from.connectedNodes.Add(to);
    }

    private bool Connected([NotNull] TrackCC from, [NotNull] TrackCC to)
    {
        var fromTile = from.GetTile();
        var toTile = to.GetTile();
        if (fromTile == null || toTile == null || fromTile == toTile) return false;
        if (!from.ConnectedTiles.Contains(toTile) || !to.ConnectedTiles.Contains(fromTile)) return false;
        // Entering a semaphore's tile from its front side would run against it.
        return !semaphores.Any(s => s != null && s.isActiveAndEnabled && s.GetTile() == toTile && s.frontTile?.tile == fromTile);
    }
}
