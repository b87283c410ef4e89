/*
 * Directs combat robots toward an enemy claim. ProcessAttack passes the injected robot list and
 * the claim's tile to ProcessRobotMove and does nothing when no claim is given. SendTo issues a
 * direct move to the tile for each robot that has an ActorCC.
 */
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

[Bind(Bind.From.New, Bind.As.Single, scene: 63)]
public partial class AttackUtil
{
	[Inject]
	private ActorDirectController actorDirectController;

	[Inject]
	private TileEnumerator tileEnumerator;

	[Inject]
	private List<PlayerClaimCC> playerClaims;

	[Inject]
	private List<CombatRobotCC> combatRobots;

	[Inject]
	private ObjectFactory objectFactory;

	[Inject]
	private SignalBus signalBus;

	private void SendTo([NotNull] List<CombatRobotCC> robots, [NotNull] Tile tile)
	{
		foreach (var robot in robots)
		{
			if (robot == null)
				continue;

			var actorCC = robot.GetComponent<ActorCC>();
			if (actorCC == null)
				continue;

			actorDirectController.SetDirectMove(actorCC, tile);
		}

		// The click marker and sound depend only on the list being non-empty, so they fire even if
		// every robot was skipped.
		if (robots.Any())
		{
			objectFactory.Create("ClickConfirm", tile.x, tile.y, null, 0, 0, -1, Faction.Neutral, true);
			signalBus.Fire(new Signal.SoundEvent("PlaceZone", null, 1));
		}
	}

	public void ProcessAttack([CanBeNull] EnemyClaimCC selectedClaim)
	{
		if (selectedClaim != null)
		{
			ProcessRobotMove(combatRobots, selectedClaim.GetTileNotNull());
		}
	}
}
