using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// The world-map screen (saving there writes a world-map save, see AbstractSaver). On start it restores a loaded
/// world-map save, lays out one selector per island (at a tenth scale, so its 35-unit sphere is the 3.5-unit spot
/// WMFogOfWarController clears), clears the fog over the visible islands and auto-saves the map.
/// </summary>
public class WorldMapScreenController : MonoBehaviour
{
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [Inject] [NotNull] private DiContainer diContainer;
    [Inject] [NotNull] private WorldMapAutoSaver worldMapAutoSaver;

    void Start()
    {
        var state = globalInfo.filename != null ? globalInfo.DeserializeGameState() : null;
        if (state is { WorldMapState: true })
        {
            var load = state.Deserialize();
            while (load.MoveNext()) { }
        }

        foreach (var island in FindObjectOfType<WorldMapGenerator>().NN("WorldMapGenerator").GetWorldMap().islands)
        {
            var go = new GameObject("Island " + island.num);
            go.transform.position = new Vector3(island.position.x * 8.0f - 4.0f - 5, 0, island.position.y * 7.0f - 3.5f);
            go.transform.localScale = 0.1f * Vector3.one;
            diContainer.InstantiateComponent<IslandMouseSelector>(go).Init(island);
        }

        FindObjectOfType<WMFogOfWarController>().NN("WMFogOfWarController").Initialise();
        worldMapAutoSaver.Save();
    }
}
