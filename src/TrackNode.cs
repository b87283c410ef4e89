using System;
using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// A placed track piece in the rail graph, with the pieces a train may move on to from it.
/// </summary>
public class TrackNode : IDijkstraNode<TrackNode>
{
    [NotNull] public readonly TrackCC track;

    [NotNull, ItemNotNull] public readonly List<TrackNode> connectedNodes = new List<TrackNode>();

    public TrackNode([NotNull] TrackCC track)
    {
        this.track = track ?? throw new ArgumentNullException(nameof(track));
    }

    public IEnumerable<TrackNode> ConnectedNodes() => connectedNodes;

    public override string ToString() => track.ToString();
}
