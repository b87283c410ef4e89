/*
 * Implements a debug build tool that reuses the DoBuild flow but overrides Create and Valid. Every
 * tile counts as valid and no ingredients are used. The faction is Player with control held and
 * Neutral otherwise. Modifier keys choose what follows the spawn: Ctrl+Shift on actors applies the
 * pet maker, Shift alone with a recipe adds a construction job, and otherwise the build finalizer
 * completes the object at once.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoDebugBuild : DoBuild
{
    [Inject] private ObjectFactory objectFactory;

    [Inject] private ObjectBuildFinalizer buildFinalizer;

    [Inject] private PetMaker petMaker;

    [Inject] private DiContainer diContainer;

    public override string HintText()
    {
        return localization.Get("UI.Build.Hint");
    }

    /// <summary>
    /// Static hook that both build tools call with each spawn's type name, coordinates, rotation
    /// and variation. Its body is empty, so the calls have no effect.
    /// </summary>
    public static void LogSpawn([CanBeNull] string type, float x, float y,
                                int rotation = 0, int variation = -1)
    {
    }


    public override GameObject Create(Tile tile)
    {
        var o = objectFactory.Create(type, tile.x + buildUtil.EvenOffset(type).x,
            tile.y + buildUtil.EvenOffset(type).z, null, 0, rotation,
                variation,
                inputUtil.control() ? Faction.Player : Faction.Neutral);
        // Any PlantCC on the spawned object is told to grow right away.
        o.GetComponent<PlantCC>()?.Grow(1000, false);
        if (type == null)
        {
            throw new System.NullReferenceException(nameof(type));
        }

        LogSpawn(type.name, tile.x + buildUtil.EvenOffset(type).x,
                tile.y + buildUtil.EvenOffset(type).z, rotation,
                variation);
        foreach (var t in buildabilityChecker.TilesCoveredByBuilding(
                     type, tile, rotation, 0))
        {
            tileUtil.Clear(t);
        }

        if (o.HasComponent<ActorCC>() && inputUtil.control()
                                      && inputUtil.shift())
        {
            petMaker.Apply(o);
        }

        // Without this branch the object goes through the build finalizer, so it appears already
        // finished.
        if (!inputUtil.control() && inputUtil.shift() && type?.recipeInfo != null)
        {
            var job =
                diContainer.InstantiateComponent<ConstructionJobCC>(o);
            job.InjectFrom(injectionFastPath);
            job.Init(type.recipeInfo, type);
        }
        else
        {
            buildFinalizer.Process(o);
        }

        return o;
    }

    /// <summary>
    /// Accepts every tile, including null, so DoBuild.OnSelect tries to build wherever the player
    /// selects.
    /// </summary>
    public override bool Valid(Tile tile)
    {
        return true;
    }
}
