/*
 * Saves the world map's islands as JSON strings, together with optional campaign progress, and
 * rebuilds them on load. Deserialize replaces the world map with a fresh container-built instance,
 * parses the strings back into islands, links the islands to one another, and then restores or
 * recalculates campaign progress. Any exception there is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class SerializableWorldMapIslands
{
    [Inject]         [NotNull] private GlobalInfo   globalInfo     = null;
    [Inject]         [NotNull] private DiContainer  diContainer    = null;
    [InjectOptional] [CanBeNull] private CampaignProgress campaignProgress = null;

    public List<String> _islands = null;

    /// <summary>
    /// A value of -1 means no campaign progress was present at save time; Deserialize then calls
    /// CalcProgress instead of SetTier.
    /// </summary>
    public int   campaignProgressTier     = -1;
    public float campaignProgressProgress = -1;

    public SerializableWorldMapIslands Serialize()
    {
        var wMap = globalInfo.worldMap;

        // With no world map, _islands keeps its prior value (null on a fresh instance), and
        // Deserialize then leaves the new world map's islands as created.
        if ( wMap != null )
        {
            _islands = wMap.islands.Select(i => JsonUtility.ToJson(i)).ToList();
        }

        if ( campaignProgress != null )
        {
            campaignProgressTier = campaignProgress.Tier;
            campaignProgressProgress = campaignProgress.ProgressInTier;
        }

        return this;
    }

    public void Deserialize()
    {
        try
        {
            globalInfo.worldMap = diContainer.Instantiate<WorldMap>();

            if ( globalInfo.worldMap == null )
            {
                throw new ArgumentNullException(nameof(globalInfo.worldMap));
            }

            if ( _islands != null )
            {
                // Null strings and strings that fail to parse are dropped, so three saved islands
                // with one bad entry load as two.
                globalInfo.worldMap.islands = _islands.Where( i => i != null )
                                                                    .Select( TryParseIsland )
                                                                    .Where( i => i != null )
                                                                    .ToList();

                // Links are restored only after the whole list exists, because each island is
                // given that full list to resolve its links against.
                foreach ( var island in globalInfo.worldMap.islands )
                {
                    if ( island != null )
                    {
                        island.DeserializeLinks( globalInfo.worldMap.islands );
                    }
                }

                globalInfo.worldMap.GenerateIslandLinks();
            }

            if ( campaignProgress != null )
            {
                if ( campaignProgressTier != -1 ) campaignProgress.SetTier( campaignProgressTier, campaignProgressProgress );
                else campaignProgress.CalcProgress();
            }
        }
        catch ( Exception e )
        {
            Debug.LogException( e );
        }
    }

    /// <summary>
    /// Returns null on a parse failure after logging it, so one bad island does not stop the rest
    /// from loading.
    /// </summary>
    private static Island TryParseIsland( String json )
    {
        try
        {
            return JsonUtility.FromJson<Island>( json );
        }
        catch ( Exception e )
        {
            Debug.LogException( e );
            return null;
        }
    }
}
