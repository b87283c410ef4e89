/*
 * Carries out road placement along a path supplied by RoadBuildManager, which acts as the path
 * finder; each path tile becomes a RoadPart. The preview spawns road objects as blueprint children
 * and records any road a tile already had in previousRoads, then restores that reference when the
 * preview is cleared. Building skips tiles that already hold a road of the same type. The road
 * type comes from RoadLayer when one is injected and otherwise from DebugType. Finishing without a
 * next node switches back to DoRoadBuildStart while ContinueAfterBuild is set.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using BuildTools;

public class DoRoadBuildExecute : AbstractDoBuilderExecute<DoRoadBuildExecute.RoadPart, RoadNode>
{
    [Inject] [NotNull] private readonly RoadBuildManager buildManager;
    [NotNull]
    private readonly Dictionary<Tile, RoadCC> previousRoads = new Dictionary<Tile, RoadCC>();
    [Inject] [NotNull] private readonly ObjectDestroyer objectDestroyer;

    [Inject(Optional = true)] [CanBeNull] public RoadLayer roadLayer;

    public bool ContinueAfterBuild = true;
    [NotNull] public string DebugType = "MudRoad";

    protected override void OnFinishNoNextNode()
    {
        if (ContinueAfterBuild)
            inputManager.SetAction<DoRoadBuildStart>();
    }

    protected override Tile MouseBiasTile()
    {
        // The cursor's x and z are rounded to the nearest tile, so (3.6, y, 7.2) selects tile (4,
        // 7); world z maps to tile y.
        float selectedx = Mathf.Round(MouseController.cursorpos.x);
        float selectedy = Mathf.Round(MouseController.cursorpos.z);
        return TileManager.Get(selectedx, selectedy);
    }

    protected override bool CanBuild(Tile tile)
    {
        return buildabilityChecker.CanBuildRoad(tile);
    }

    protected override IPathFinder<RoadNode> GetPathFinder()
    {
        return buildManager;
    }

    protected override bool PreventOverlapOnNextTile()
    {
        return false;
    }

    protected override void ProcessPathNode(Tile tile, Tile nextnode, List<RoadPart> ret, ref int rot, ref bool high)
    {
        // Each path tile becomes one part with the incoming rotation; nextnode and high are not
        // used here.
        ret.Add(new RoadPart(tile, rot));
    }

    protected override void BuildBlueprint(RoadPart p, GameObject preview)
    {
        // Without a RoadLayer no preview objects are created.
        if (roadLayer != null)
        {
            if (p.tile.road != null && !previousRoads.ContainsKey(p.tile))
            {
                previousRoads.Add(p.tile, p.tile.road);
            }

            GameObject structure =
                objectFactory.Create(roadLayer.GetRoadType(), p.tile.x, p.tile.y, null);
            structure.AddComponent<IsBlueprint>();
            // Parenting under the preview lets ClearBlueprint find and remove them.
            structure.SetParent(preview);
        }
    }

    public override void ClearBlueprint([CanBeNull] GameObject preview)
    {
        if (preview != null && preview.transform != null)
        {
            List<GameObject> toDelete = new List<GameObject>();
            foreach (Transform preBlueprint in preview.transform)
            {
                if (preBlueprint == null) continue;
                toDelete.Add(preBlueprint.gameObject);
            }

            foreach (GameObject go in toDelete)
            {
                if (go != null)
                {
                    objectDestroyer.Destroy(go, true);
                    // The tile's earlier road, if one was recorded, is reassigned after the
                    // preview object is destroyed.
                    Tile tile = go.GetTile();
                    if (tile != null && previousRoads.ContainsKey(tile))
                    {
                        tile.road = previousRoads[tile];
                        if(tile.road == null){
                            tile.road = null;
                        }
                    }
                }
            }
        }
    }

    public override bool NeedsToBuildNode(RoadPart tp)
    {
        // False only when the tile already has a road with meta of the same type, so a road of
        // another type is rebuilt.
        return !(tp.tile.road != null && tp.tile.road.gameObject.HasMeta() && (tp.tile.road.gameObject.GetObjectType() == RoadType()));
    }

    [CanBeNull]
    protected override GameObject BuildNode([NotNull] RoadPart tp)
    {
        ObjectType roadType = RoadType();
        // The same test as NeedsToBuildNode, returning null when nothing is built.
        if (tp.tile.road != null && tp.tile.road.gameObject.HasMeta() && (tp.tile.road.gameObject.GetObjectType() == roadType))
        {
            return null;
        }

        DoDebugBuild.LogSpawn(roadType.name, tp.tile.x, tp.tile.y);
        return objectFactory.Create(roadType, tp.tile.x, tp.tile.y, null);
    }

    [NotNull]
    private ObjectType RoadType()
    {
        return roadLayer != null
            ? roadLayer.GetRoadType()
            : objectTypeRepo.Get(DebugType);
    }

    public override List<string> BuildRecipe()
    {
        // Null when the road type has no building recipe info.
        return RoadType().buildingRecipeInfo?.Ingredients.ParseRecipeString();
    }

    public class RoadPart : AbstractBuildPart
    {
        [NotNull] public Tile tile;
        /// <summary>
        /// Rotation handed through unchanged from the path processing.
        /// </summary>
        public readonly int rot;

        public RoadPart([NotNull] Tile tile, int rot)
        {
            this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
            this.rot = rot;
        }

        public override Tile GetTile()
        {
            return tile;
        }

        public override bool GetHigh()
        {
            // Road parts are always flat.
            return false;
        }
    }
}
