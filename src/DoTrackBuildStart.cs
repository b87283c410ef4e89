/*
 * First stage of track building: starting is allowed only where a track can be built, and the
 * track hint is shown.
 */
using BuildTools;

public class DoTrackBuildStart : AbstractDoBuilderStart<DoTrackBuildExecute, DoTrackBuildExecute.TrackPart, TileNode> {
	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildTrack(tile);
	}

	public override string HintText() {
		return localization.Get("UI.Track.Hint");
	}
}
