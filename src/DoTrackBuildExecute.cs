/*
 * Second stage of track building. It uses the injected TrackBuildManager as the path finder and
 * turns each step of the path into a TrackPart with an object type, rotation and height.
 * ProcessPathNode receives rot and high by ref, so the heading and height carry from one tile to
 * the next. Parts are first shown as blueprint children of a preview object and later placed
 * through the object factory. When no next node remains, control returns to DoTrackBuildStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoTrackBuildExecute : AbstractDoBuilderExecute<DoTrackBuildExecute.TrackPart, TileNode> {
	[NotNull]
	[Inject]
	protected new TrackBuildManager buildManager;

	public override string HintText() {
		return localization.Get("UI.Track.Hint");
	}

	public override List<string>? BuildRecipe() {
		return new List<string> { "TrackParts" };
	}

	protected override void OnFinishNoNextNode() {
		inputManager.SetAction<DoTrackBuildStart>();
	}

	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildTrack(tile);
	}

	protected override IPathFinder<TileNode> GetPathFinder() {
		return buildManager;
	}

	/// <summary>
	/// Chooses the part from where nextnode lies relative to the current heading. For example, with
	/// rot 0 and the next tile to the right, rot becomes 90 and the part is a curve at 90 + 270 =
	/// 360. To the left, rot becomes -90 and the part is a curve at -90 + 180 = 90.
	/// </summary>
	protected override void ProcessPathNode(Tile tile, Tile nextnode, List<TrackPart> ret, ref int rot, ref bool high) {
		string type = "TracksCurve";
		Vector3 fwd = tile + Quaternion.Euler(0, rot, 0) * Vector3.forward;
		Vector3 right = tile + Quaternion.Euler(0, rot, 0) * Vector3.right;
		Vector3 left = tile + Quaternion.Euler(0, rot, 0) * Vector3.left;
		int rot2 = 0;
		if(nextnode == fwd) {
			type = high ? "TracksBridge" : "TracksStraight";
		} else if(nextnode == right) {
			rot += 90;
			rot2 = 270;
			type = high ? "TracksBCurve" : "TracksCurve";
		} else if(nextnode == left) {
			rot -= 90;
			rot2 = 180;
			type = high ? "TracksBCurve" : "TracksCurve";
		} else {
			// A next node behind or not adjacent is treated as straight ahead.
			type = high ? "TracksBridge" : "TracksStraight";
		}

		// Height changes only between two consecutive straights of the same level. Going up, the
		// previous part becomes Ramp1 and this one Ramp2. Going down, the previous part becomes
		// Ramp2 turned 180 and this one Ramp1 turned 180. Curves never start a ramp.
		if(high != sollHigh && ret.Any()) {
			TrackPart last = ret.Last().NN("?");
			if((type == "TracksStraight" && last.type == objectTypeRepo.Get("TracksStraight"))
			   || (type == "TracksBridge" && last.type == objectTypeRepo.Get("TracksBridge"))) {
				if(sollHigh) {
					last.type = objectTypeRepo.Get("TracksRamp1");
					type = "TracksRamp2";
					high = sollHigh;
				} else {
					last.type = objectTypeRepo.Get("TracksRamp2");
					last.rot += 180;
					rot2 += 180;
					type = "TracksRamp1";

					high = sollHigh;
				}
			}
		}

		// The rotation is stored without wrapping, so values such as 360 or -90 occur.
		ret.Add(new TrackPart(tile, objectTypeRepo.Get(type), rot + rot2, high));
	}

	protected override void BuildBlueprint(TrackPart p, GameObject? preview) {
		GameObject o = simpleObjectCreator.Create(p.type, p.tile.x, p.tile.y, 0, p.rot);
		o.AddComponent<IsBlueprint>();
		o.SetParent(preview, true);
	}

	public override void ClearBlueprint(GameObject preview) {
		preview.ClearChildren();
	}

	protected override GameObject BuildNode([NotNull] TrackPart tp) {
		return objectFactory.Create(tp.type, tp.tile.x, tp.tile.y, null, 0, tp.rot);
	}

	/// <summary>
	/// One planned track piece. The constructor rejects a null tile or type.
	/// </summary>
	public class TrackPart : AbstractBuildPart {
		[NotNull]
		public Tile tile;

		[NotNull]
		public ObjectType type;
		public int rot;
		public bool high;

		public TrackPart([NotNull] Tile tile, [NotNull] ObjectType type, int rot, bool high) {
			this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
			this.type = type ?? throw new ArgumentNullException(nameof(type));
			this.rot = rot;
			this.high = high;
		}

		public override Tile GetTile() {
			return tile;
		}

		public override bool GetHigh() {
			return high;
		}
	}
}
