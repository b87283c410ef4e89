/*
 * Each frame, updates the supplying ship of every injected harbour in list order. It stops at the
 * first ship found waiting after telling it to approach, so at most one ship starts approaching
 * per frame, and ships later in the list skip that frame's update.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, lazy: false, scene: Bind.SceneMain)]
public class CargoShipSpawner : MonoBehaviour {
    [Zenject.Inject] [NotNull] [ItemNotNull] private List<HarbourCC> harbours = null!;

    [NotNull]
    private IEnumerable<SupplyingShip> supplyingShips => harbours.Select(h => h.supplyingShip);

    private void Update() {
        foreach (var ship in supplyingShips) {
            if (ship != null) {
                ship.Update();
                if (ship.shipState == SupplyingShip.ShipState.Waiting) {
                    ship.ApproachHarbour();
                    break;
                }
            }
        }
    }
}
