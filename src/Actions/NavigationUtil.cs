namespace Actions {
	using UnityEngine;
	using JetBrains.Annotations;
	using Pathfinding;
	using Pathfinding.RVO;

	[Bind(Bind.From.New,Bind.As.Single,true,null,null,63,false)]
	public class NavigationUtil {
		
		/// <summary>
		/// Calculates the Speed of an actor.
		/// <br/> speed = movement speed * speedFactor * road speed factor.
		/// </summary>
		public float GetSpeed([NotNull] ActorCC actor, float speedFactor) {
			if(actor==null) throw new System.ArgumentNullException(nameof(actor));
			var b=GetRoadSpeedFactor(actor);
			// For example, movement speed 2, speedFactor 1 and road factor 1.5 give 3.
			return actor.workSystem.GetMovementSpeed()* speedFactor*b;
		}

		/// <summary>
		/// 1 off-road or while the road is under construction, else 1 plus the road's bonus: a
		/// bonus of 0.5 gives 1.5.
		/// </summary>
		static float GetRoadSpeedFactor([NotNull] Component actor) {
			var gameObject = actor.GetTile();
			var roadSpeedFactor=1f;
			if(gameObject!=null && gameObject.road!=null && gameObject.road.gameObject!=null && !gameObject.road.gameObject.UnderConstruction())
				roadSpeedFactor+=gameObject.road.type.SpeedBonus;
			return roadSpeedFactor;
		}

		public float GetSpeed(CarriageCC carriage) {
			if(carriage==null) throw new System.ArgumentNullException(nameof(carriage));
			return GetRoadSpeedFactor(carriage)*carriage.type.Speed;
		}

		[CanBeNull]
		public Path Path([NotNull] MonoBehaviour actor, [NotNull] Seeker seeker, [NotNull] IAstarAI lerp, Vector3 target) {
			seeker.CancelCurrentPathRequest();
			seeker.ReleaseClaimedPath();
			var path = seeker.StartPath(actor.SafePosition(), target);
			var mb = lerp as MonoBehaviour;
			if(mb!=null) mb.enabled=true;
			lerp.isStopped=false;
			return path;
		}

		/// <summary>
		/// Removes every navigation component that SetupNavigationAgentStuff adds. Object.Destroy
		/// takes effect at the end of the frame.
		/// </summary>
		public void Reset([NotNull] ActorCC actor) {
			RVOController _rvo = actor.GetComponent<RVOController>();
			if(_rvo!=null) {
				Object.Destroy(_rvo);
			}
			AIPath _aipath= actor.GetComponent<AIPath>();
			if(_aipath!=null) {
				Object.Destroy(_aipath);
			}
			AILerp _ailerp= actor.GetComponent<AILerp>();
			if(_ailerp!=null) {
				Object.Destroy(_ailerp);
			}
			SimpleSmoothModifier _smooth= actor.GetComponent<SimpleSmoothModifier>();
			if(_smooth!=null) {
				Object.Destroy(_smooth);
			}
			Seeker _seeker=actor.GetComponent<Seeker>();
			if(_seeker!=null) {
				Object.Destroy(_seeker);
			}
		}

		public void SetupNavigationAgentStuff([NotNull] MonoBehaviour actor, bool withCollisionAvoidance) {
			if (actor == null) {
				throw new System.ArgumentNullException(nameof(actor));
			}
			// A Seeker marks setup as done, so repeat calls do nothing.
			if (actor.gameObject.HasComponent<Seeker>()) return;
			var seeker = actor.gameObject.AddComponentNotNull<Seeker>();
			// Original keeps the exact requested start and end points instead of snapping them to
			// graph nodes.
			seeker.startEndModifier.NN("_seeker.startEndModifier").exactEndPoint = StartEndModifier.Exactness.Original;
			seeker.startEndModifier.NN("_seeker.startEndModifier").exactStartPoint = StartEndModifier.Exactness.Original;
			

			var smooth = actor.gameObject.AddComponentNotNull<SimpleSmoothModifier>();
			smooth.maxSegmentLength = .2f;
			smooth.iterations=4;
			smooth.strength=.2f;

			var rvo = actor.gameObject.AddComponentNotNull<RVOController>();
			rvo.radius = 0.5f/2;

			rvo.maxNeighbours = 5;
			// With avoidance the agent moves with AIPath, otherwise with AILerp, which follows the
			// path exactly. The RVOController is added either way.
			if(withCollisionAvoidance) {
				var ai = actor.gameObject.AddComponentNotNull<AIPath>();
				ai.gravity = Vector3.zero;
				ai.radius=.2f;
				ai.slowWhenNotFacingTarget=false;
				ai.rotationSpeed*=3;
				ai.constrainInsideGraph=false;
			} else {
				var ai = actor.gameObject.AddComponentNotNull<AILerp>();
				ai.rotationSpeed*=3;
			}
		}

		/// <summary>
		/// Switches an AILerp agent to AIPath with the same settings as SetupNavigationAgentStuff,
		/// so keep both in step. Objects without AILerp are left unchanged.
		/// </summary>
		public void UpdateNavigationAlgorithm([NotNull] GameObject gameObject) {
			if (gameObject == null) {
				throw new System.ArgumentNullException(nameof(gameObject));
			}
			if(gameObject.HasComponent<AILerp>()) {
				gameObject.SafeRemoveComponent<AILerp>();
				var ai = gameObject.AddComponentNotNull<AIPath>();
				ai.gravity = Vector3.zero;
				ai.radius=.2f;
				ai.slowWhenNotFacingTarget=false;
				ai.rotationSpeed*=3;
				ai.constrainInsideGraph=false;
			}
		}
	}
}
