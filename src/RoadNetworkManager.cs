/*
 * Settles tiles claimed by more than one road. For each injected road, a tile with no road takes
 * it. If the tile already holds a different road, a blueprint occupant is destroyed and replaced
 * by this road; otherwise this road is destroyed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(
    Bind.From.New,
    Bind.As.Single,
    false,
    null,
    null,
    63,
    false)]
public class RoadNetworkManager {
    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<RoadCC> roads;

    [Inject]
    [NotNull]
    private ObjectDestroyer objectDestroyer;

    public void CleanDuplicateRoads() {
        // Iterates over a copied list, so destroying roads during the pass does not change what is
        // being walked.
        foreach (var road in roads.NotNull().ToList()) {
            var t = road.GetTile();
            // This skips only the current road; the pass goes on with the rest.
            if (t == null) continue;
            
            if (objectDestroyer == null) {
                throw new Exception("objectDestroyer");
            }

            // A tile's existing road is replaced only when it is a blueprint; a finished road
            // always keeps its tile.
            if (t.road != null && t.road.gameObject != null && t.road != road) {
                if (t.road.gameObject.HasComponent<IsBlueprint>()) {
                    objectDestroyer.Destroy(t.road.gameObject);
                    t.road = road;
                }
                else {
                    objectDestroyer.Destroy(road.gameObject);
                }
            }
            else if (t.road == null) {
                t.road = road;
            }
        }
    }
}
