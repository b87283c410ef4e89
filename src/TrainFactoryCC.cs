/*
 * Spawns a train on a building's own footprint and cleans it up when the building goes. BuildTrain
 * first checks CanBuildTrain, deducts the locomotive price, places one locomotive and length-1
 * wagons along the building's axis and selects the locomotive. It then binds the train's start and
 * end tracks to the tiles at both ends of the footprint, activates it and reserves segments.
 * InjectFrom supplies every dependency and must run before any other member is used. Each
 * instantiated train is kept in trains so OnDestroy can destroy its wagons and locomotive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

[Serializable]
public class TrainFactoryCC : BuildingCC<TrainFactoryInfo>, IDeconstructable
{
    [NotNull] private ObjectFactory objectFactory;

    /// <summary>
    /// A train is added right after instantiation, so one whose build later throws still stays
    /// listed and is cleaned up by OnDestroy.
    /// </summary>
    [NotNull]
    private readonly List<Train> trains = new List<Train>();

    [NotNull] private DiContainer diContainer;

    [NotNull] private TrackSegmentManager segmentManager;

    [NotNull, ItemNotNull]
    private List<TrackCC> tracks;

    [CanBeNull] private SelectionController selectionController;

    [NotNull] private ObjectTypeRepo objectTypeRepo;
    [NotNull] private TileEnumerator     tileEnumerator;
    [NotNull] private GlobalInfo         globalInfo;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        globalInfo            = injectionFastPath.globalInfo;
        objectFactory         = injectionFastPath.objectFactory;
        diContainer           = injectionFastPath.diContainer;
        // segmentManager is the only dependency checked here, so a missing one fails at injection
        // rather than later inside Segmentfree.
        segmentManager        = injectionFastPath.trackSegmentManager                               ?? throw new NullReferenceException("injectionFastPath.trackSegmentManager");
        tracks                = injectionFastPath.tracks;
        selectionController   = injectionFastPath.selectionController;
        objectTypeRepo        = injectionFastPath.objectTypeRepo;
        tileEnumerator        = injectionFastPath.tileEnumerator;
    }


    [NotNull, ItemNotNull]
    public IEnumerable<TrackCC> GetTracks()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        // Lazily walks every object on every covered tile and keeps its TrackCC. Null tiles, null
        // entries and objects without the component are dropped.
        return tileEnumerator.GetCoveredTiles(gameObject)
            .Where(t => t != null)
            .SelectMany(e => e.stuffOnTile)                        .Where(t => t != null)
            .Select(s => s.GetComponent<TrackCC>())                     .Where(t => t != null);
    }

    /// <summary>
    /// Footprint size in tiles, which is also the vehicle count: one locomotive plus length-1
    /// wagons.
    /// </summary>
    private int length => objectType.baseInfo.Size;

    [NotNull]
    public Train BuildTrain([CanBeNull] ObjectType _locomotivetype = null)
    {
        if (this == null || transform == null)
            throw new Exception("null train");

        if (!CanBuildTrain(_locomotivetype))
            throw new Exception("track segment occupied");

        // Created through the container so that the train's own injected dependencies are filled.
        var train = diContainer.Instantiate<Train>();
        trains.Add(train);


        // With no type given, the default locomotive is used, and its wagon type comes from its
        // LocomotiveInfo.
        var locomotiveType =
            _locomotivetype
         ?? objectTypeRepo.Get("TrainLocomotive");

        var locomotiveInfo = locomotiveType.CINN<LocomotiveInfo>();

        var wagontype =
                objectTypeRepo.Get(
                    locomotiveInfo.WagonType.NN("WagonType"));


        if (globalInfo != null)
            globalInfo.Money -= locomotiveInfo.Price;

        BuildLocomotive(train,locomotiveType);

        // For length 4, w runs 1 to 3, so the locomotive sits at offset 1.5 and the wagons at 0.5,
        // -0.5 and -1.5, centred on the building.
        for (var w = 1;  w <= length-1;  w++) BuildWagon(train, w, wagontype);

        if (train.locomotive!=null)
            selectionController?.SelectObject(train.locomotive.gameObject);
        // Both vectors divide a Vector3 by 2, so the half-length is not truncated. The front tile
        // lies on the negative-right side, where GetTrainPosition puts the locomotive, and the
        // back tile lies under the last wagon.
        var backtile =
            TileManager.GetNotNull(transform.SafePosition() + transform.SafeRotation() * Vector3.right * (length - 1) / 2);
        var fronttile =
            TileManager.GetNotNull(transform.SafePosition() - transform.SafeRotation() * Vector3.right * (length - 1) / 2);
        try
        {
            // Single throws when a tile holds no matching track or more than one, and the catch
            // below rewraps that with context.
            train.currentStartTrackStart = tracks.Single(t => TileManager.GetNotNull(t) == backtile);
            train.currentStartTrackEnd   = tracks.Single(t => TileManager.GetNotNull(t) == fronttile);
        }
        catch (Exception e)
        {
            throw new Exception("Error assigning start and end tracks.", e);
        }

        if (train.currentStartTrackStart == null) throw new NullReferenceException("train.currentStartTrackStart");
        if (train.currentStartTrackEnd == null) throw new NullReferenceException("train.currentStartTrackEnd");
        // Activated only after both start tracks are set; TrainMoveChecker.ShouldDrive returns
        // false while the locomotive is inactive.
        train.locomotive.active = true;

        train.curveManager.ReserveSegments();
        signalBus.Fire<Signal.ArrowUpdateRequest>();
        return train;
    }

    void BuildWagon([NotNull]Train train, int w, [NotNull] ObjectType wagonType)
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        if (wagonType  == null) throw new ArgumentNullException(nameof(wagonType));
        // Float division keeps half offsets: length 3 gives 0 for w=1 and -1 for w=2, behind the
        // locomotive at 1.
        var pos = GetTrainPosition((length - 1) / 2f-w);        
       var wagon = objectFactory.Create(
            wagonType, 
            pos.x, pos.z,
            null, 0,
            gameObject.SafeRotation().eulerAngles.y-90, 
            -1, 
            Faction.Neutral,
            true);
        train.Register(wagon.GetComponentNotNull<TrainWagonCC>());
    }

    Vector3 GetTrainPosition(float relPos)
    {
        // Unity's null check also catches a destroyed component, which then yields the zero vector
        // instead of throwing.
        if (this == null || transform == null) return default;
        // Positive relPos moves along the building's local left axis, toward the front tile.
        return transform.position + transform.rotation * (relPos * Vector3.left);
    }

    void BuildLocomotive([NotNull] Train train, [NotNull] ObjectType locomotiveType)
    {
        if (locomotiveType == null) throw new ArgumentNullException(nameof(locomotiveType));
        var pos = GetTrainPosition((length - 1) / 2f);
        var locomotive = objectFactory.Create(
            locomotiveType, 
            pos.x, pos.z,
             null, 0,
            gameObject.SafeRotation().eulerAngles.y-90, 
            -1, 
            Faction.Neutral,
            true);
        train.Register(locomotive.GetComponentNotNull<TrainWagonCC>());
        // The locomotive object must carry LocomotiveCC besides TrainWagonCC; the link is set in
        // both directions.
        var locomotiveCc = locomotive.GetComponent<LocomotiveCC>();
        if (locomotiveCc == null) throw new NullReferenceException("locomotiveCc");
        train.locomotive = locomotiveCc;
        locomotiveCc.train = train;
    }

    /// <summary>
    /// A null type checks only the segment. A type whose locomotiveInfo is null makes the lifted
    /// comparison false, so it can't be built.
    /// </summary>
    public bool CanBuildTrain([CanBeNull] ObjectType traintype = null)
        => Segmentfree
           && (traintype == null || traintype.locomotiveInfo?.Price <= globalInfo.Money);

    /// <summary>
    /// Reads the segment under the building tile's SubTileLow. A missing segment gives null, which
    /// is not true, so it counts as free.
    /// </summary>
    public bool Segmentfree => segmentManager
        .GetSegment(this.GetTileNotNull().SubTileLow)
        ?.IsReserved() != true;


    void OnDestroy()
    {
        // Null trains and wagons, or wagons whose objects are already gone, are skipped so
        // teardown doesn't throw.
        foreach (var t in trains.Where(e => e != null))
        {
            foreach (var w in t.wagons.Where(w => w != null && w.gameObject != null))
            {
                objectDestroyer.Destroy(w.gameObject);
            }

            if (t.locomotive != null)
                objectDestroyer.Destroy(t.locomotive.gameObject);
        }
    }
}
