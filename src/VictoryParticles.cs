/*
 * Listens for VictoryEvent between Initialize and Dispose. When an event arrives with particles
 * set, it asks the border controller to spawn expansion particles over the tiles around each
 * visible player claim.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short) 9, false)]
public class VictoryParticles : IInitializable, System.IDisposable
{
	[Inject]
	[NotNull]
	private BorderController borderController;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<PlayerClaimCC> playerClaims;

	[Inject]
	[NotNull]
	private TileEnumerator tileEnumerator;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	private void SpawnWinParticles([CanBeNull] Signal.VictoryEvent ve)
	{
		if (this != null && ve != null && ve.particles)
		{
			// A lazy filter that the foreach evaluates; null, destroyed or off-screen claims get
			// no particles.
			var toSpawn = playerClaims.Where(c => c != null && c.transform != null && c.transform.IsVisible());

			foreach (var c in toSpawn)
			{
				borderController.CreateExpansionParticles(c, tileEnumerator.TilesAround(c.gameObject));
			}
		}
	}

	public void Initialize()
	{
		signalBus.Subscribe<Signal.VictoryEvent>(SpawnWinParticles);
	}

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.VictoryEvent>(SpawnWinParticles);
	}
}
