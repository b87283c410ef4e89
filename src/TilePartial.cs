using JetBrains.Annotations;
using UnityEngine;

public partial class Tile
{
    /// <summary>
    /// Lays the item on the ground of this tile: it leaves its carrier for the shared parent of its
    /// type, is registered here, then goes to its stack slot (or exactPosition) with an optional
    /// cloud.
    /// </summary>
    private void ProcessDropOnGround([NotNull] in GameObject go, in Vector3? exactPosition, bool smokeCloud, bool rotate)
    {
        if (go.HasMeta())
            go.SetParent(gameObjectManager.GetParentFor(go.GetObjectType()), true);

        RegisterDrop(go);

        // Registered first, so the item's own index in itemsOnTile decides its stack slot.
        positionManager.UpdateHeightAndPosition(this, go, exactPosition, rotate);

        if (smokeCloud)
            signalBus.Fire(new Signal.SmokeCloudEvent(go.SafePosition(), "SmokeCloud"));
    }
}
