using UnityEngine;

/// <summary>
/// Marks the world-map screen: saving there writes a world-map save (AbstractSaver).
/// </summary>
public class WorldMapScreenController : MonoBehaviour
{
}
