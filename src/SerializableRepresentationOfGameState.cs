/*
 * Captures the whole game state into one serializable object and rebuilds it on load. Serialize
 * always records the version, global info and world map islands. Only when the save is not a world
 * map state does SerializeIslandState fill the remaining island parts, each built through the
 * injected container and asked to serialize itself. Deserialize returns an enumerator that
 * restores global info and islands first, then, for island saves, restores each part in a fixed
 * order, running each part's enumerator to its end before the next part starts. The static loading
 * flag stays raised while Deserialize runs, and deferred work on DelayedDeserializationBehaviour
 * is executed once all parts are restored.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

[Serializable]
public class SerializableRepresentationOfGameState
{
    [Inject] [NotNull] private DiContainer diContainer = null;

    /// <summary>
    /// Set true at the start of Deserialize and back to false only after the delayed work has run
    /// at its end.
    /// </summary>
    public static bool loading = false; // tell all other scripts so they know to ignore calls to can their position

    // Serialized Data
    public SerializedGameObjects      objects = null;

    /// <summary>
    /// The island parts below stay null unless SerializeIslandState ran, and Deserialize skips any
    /// part that is null.
    /// </summary>
    public SerializedMap              map = null;

    public SerializedObjectives       objectives = null;

    public SerializedCompleteRecommendations completeRecommendations;

    public SerializedZones            zones = null;

    public SerializedUnlocks          unlocks = null;

    public SerializedVictories victories;

    public SerializedExactSpawns exactSpawns = null;

    public SerializedLogisticsSystem   logSystem = null;

    public SerializedCamera          camera = null;

    public SerializedGlobalInfo       globalInfo;
    public SerializableWorldMapIslands islands;

    private bool  log = false;

    public string Version;

    /// <summary>
    /// True when only the world map was saved; Deserialize then restores just globalInfo and
    /// islands and skips every island part.
    /// </summary>
    public bool WorldMapState;


    public void Serialize( bool isWorldMapState)
    {
        WorldMapState = isWorldMapState;
        Version       = PatchInfo.Version;

        globalInfo = diContainer.Instantiate<SerializedGlobalInfo>().Serialize();
        islands    = diContainer.Instantiate<SerializableWorldMapIslands>().Serialize();

        if ( !WorldMapState )
        {
            SerializeIslandState();
        }
    }

    /// <summary>
    /// Each part is created by the container and serialized in turn. A failure is rethrown wrapped
    /// with the part's name and the original as inner exception, so the first failing part stops
    /// all later ones and the caller can see which part failed.
    /// </summary>
    private void SerializeIslandState()
    {
        try
        {
            objects = diContainer.Instantiate<SerializedGameObjects>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedGameObjects.", e);
        }

        try
        {
            map = diContainer.Instantiate<SerializedMap>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedMap.", e);
        }

        try
        {
            objectives = diContainer.Instantiate<SerializedObjectives>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedObjectives.", e);
        }

        try
        {
            zones = diContainer.Instantiate<SerializedZones>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedZones.", e);
        }

        try
        {
            unlocks = diContainer.Instantiate<SerializedUnlocks>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedUnlocks.", e);
        }

        try
        {
            completeRecommendations = diContainer.Instantiate<SerializedCompleteRecommendations>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedCompleteRecommendations.", e);
        }

        try
        {
            camera = diContainer.Instantiate<SerializedCamera>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedCamera.", e);
        }

        try
        {
            logSystem = diContainer.Instantiate<SerializedLogisticsSystem>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedLogisticsSystem.", e);
        }


        try
        {
            exactSpawns = diContainer.Instantiate<SerializedExactSpawns>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedExactSpawns.", e);
        }

        try
        {
            victories = diContainer.Instantiate<SerializedVictories>().Serialize();
        }
        catch ( Exception e )
        {
            throw new Exception("Error serializing SerializedVictories.", e);
        }
    }


    /// <summary>
    /// Yields null once per step of each inner part, so a caller that advances it frame by frame
    /// spreads the load across frames; the inner Current values are discarded.
    /// </summary>
    [NotNull]
    public IEnumerator Deserialize()
    {
        this.Inject();

        Debug.Log( "Loading save game from version " + Version + " to " + PatchInfo.Version );

        // Both versions go into crash report metadata before any restoring starts, so a crash
        // during the load carries them.
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata( "SaveFileVersion", Version );
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata( "GameVersion",     PatchInfo.Version );

        loading = true;

        globalInfo?.Inject().Deserialize();
        islands?.Inject().Deserialize();

        if ( !WorldMapState )
        {
            if ( log ) Debug.Log( "Deserializing taskmap " );
            // The order is fixed: map, zones, objects, exact spawns, objectives, unlocks, camera,
            // recommendations, logistics, victories. Each part is restored only after every part
            // before it has finished, and a null part leaves its task null so its loop never runs.
            var taskmap = map?.Inject().Deserialize();
            while ( taskmap != null && taskmap.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskzones " );
            var taskzones = zones?.Inject().Deserialize();
            while ( taskzones != null && taskzones.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskobjects " );
            var taskobjects = objects?.Inject().Deserialize();
            while ( taskobjects != null && taskobjects.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskexactSpawns " );
            var taskexactSpawns = exactSpawns?.Inject().Deserialize();
            while ( taskexactSpawns != null && taskexactSpawns.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskobjectives " );
            var taskobjectives = objectives?.Inject().Deserialize();
            while ( taskobjectives != null && taskobjectives.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskunlocks " );
            var taskunlocks = unlocks?.Inject().Deserialize();
            while ( taskunlocks != null && taskunlocks.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskcamera " );
            var taskcamera = camera?.Inject().Deserialize();
            while ( taskcamera != null && taskcamera.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing recommendations " );
            var taskRecommendations = completeRecommendations?.Inject().Deserialize();
            while ( taskRecommendations != null && taskRecommendations.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing tasklogSystem " );
            var tasklogSystem = logSystem?.Inject().Deserialize();
            while ( tasklogSystem != null && tasklogSystem.MoveNext() )
            {
                yield return null;
            }

            if ( log ) Debug.Log( "Deserializing taskvictories " );
            var taskvictories = victories?.Inject().Deserialize();
            while ( taskvictories != null && taskvictories.MoveNext() )
            {
                yield return null;
            }
        }

        // Runs once all parts are restored. SerializableWorldObject hands work to the same class
        // through Schedule, such as resolving additional spawns by name, and that work needs the
        // named objects to already be registered.
        DelayedDeserializationBehaviour.Execute();

        // A null Version is reported as "?".
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata( "DeserializedFromVersion", Version ?? "?" );


        loading = false;
    }
}
