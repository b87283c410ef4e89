/*
 * Runs the second stage of a path-building tool. Init supplies a start; each frame the hovered
 * tile becomes the target, and the neighbouring tile the cursor leans toward becomes the tile
 * after it. GetPath asks the subclass's path finder for a route, and ProcessPathNode turns each
 * tile and its successor into parts. UpdateBlueprint previews those parts, and Update totals the
 * ingredients they need. OnSelect builds the parts and spends ingredients, then calls Init again
 * just past the last part so the next segment chains on. If there is nothing to build, it ends
 * through OnFinishNoNextNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace BuildTools{
    public abstract class AbstractDoBuilderExecute<TPart, TNode> : AbstractDo
        where TPart : AbstractBuildPart
        where TNode : ITileNodeContainer{
        [Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;
        [Inject, NotNull] protected SimpleObjectCreator simpleObjectCreator;
        [InjectOptional, CanBeNull] protected MouseController mouseController;
        [Inject, NotNull] protected ObjectFactory objectFactory;
        [Inject, NotNull] private DiContainer diContainer;
        [Inject, NotNull] private InjectionFastPath injectionFastPath;
        [Inject, NotNull] private ObjectDestroyer objectDestroyer;
        [Inject, NotNull] protected BuildabilityChecker buildabilityChecker;
        [Inject, NotNull] private RoadNetworkManager roadNetworkManager;
        [Inject, NotNull] private RecipeUtil recipeUtil;
        /// <summary>
        /// Parts of the current preview path. Update reads its count for the ingredient totals, and
        /// Activate resets it so no stale totals show.
        /// </summary>
        [CanBeNull] private IEnumerable<TPart> blueprintpath;
        [CanBeNull] private Tile targetTile;
        /// <summary>
        /// Tile after the target, taken from MouseBiasTile. GetPath uses it as the successor of the
        /// final path tile, which fixes that part's direction.
        /// </summary>
        private Tile targetNextTile;
        private GameObject previewgo;
        private StartPosRot start;
        /// <summary>
        /// Height wanted for upcoming parts. It is seeded from the start height and flipped by
        /// CycleVariation.
        /// </summary>
        protected bool sollHigh;
        /// <summary>
        /// False forces UpdateBlueprint to rebuild the preview even when the hovered tile and bias
        /// tile are unchanged.
        /// </summary>
        private bool valid;

        protected abstract bool CanBuild([NotNull] Tile posrot);

        [NotNull]
        protected abstract IPathFinder<TNode> GetPathFinder();

        /// <summary>
        /// Called once for each path tile that has a successor. Implementations append parts to ret
        /// and update lastrot and high, which carry over to the next tile.
        /// </summary>
        protected abstract void ProcessPathNode([NotNull] Tile tile, [NotNull] Tile nextnode,
            [NotNull] List<TPart> ret, ref int lastrot, ref bool high);

        protected abstract GameObject BuildNode(TPart tp);

        protected abstract void BuildBlueprint([NotNull] TPart tp, [NotNull] GameObject preview);

        /// <summary>
        /// Ingredient type names for one part, where a repeated name means more than one unit. Null
        /// means no cost, which blanks the totals and skips the ingredient check.
        /// </summary>
        [CanBeNull, ItemNotNull]
        public abstract List<string> BuildRecipe();

        protected abstract void OnFinishNoNextNode();

        public override void Activate(){
            base.Activate();
            if (buildableOverlay != null)
                buildableOverlay.Activate(CanBuild);
            blueprintpath = null;
            sizePreview.SetEnabled(true);
        }

        public override void Deactivate(){
            sizePreview.SetEnabled(false);
            sizePreview.SetWarning(false);
        }

        /// <summary>
        /// Starts a new segment. sollHigh takes the start height, so any earlier toggle is replaced
        /// by the height the previous segment ended at.
        /// </summary>
        public void Init([NotNull] StartPosRot posrot){
            start = posrot;
            sollHigh = start.high;
        }

        public override void Update(){
            if (Input.GetButtonDown("CycleVariation")){
                // Flipping the height invalidates the preview, so the next UpdateBlueprint
                // rebuilds it at the new height.
                sollHigh = !sollHigh;
                valid = false;
            }

            if (sizePreview != null){
                List<string> bparts = BuildRecipe();
                if (bparts == null){
                    sizePreview.text = "";
                    return;
                }
                string text = "";
                bool warn = false;
                if (blueprintpath != null){
                    foreach (IGrouping<string, string> recipes in bparts.GroupBy(r => r)){
                        if (recipes != null && recipes.Key != null){
                            ObjectType type = objectTypeRepo.Get(recipes.Key);
                            int avail = tagRepo.AllByType(type)
                                .Count(o => ExtGameObjectReservation.Available(o) &&
                                            ExtGameObject.GetTile(o)?.faction == Faction.Player);
                            // Need is the count of preview parts times the occurrences of this
                            // name in one recipe. For example, a recipe A, A, B over four parts
                            // needs 8 of A and 4 of B, and the warning shows when either exceeds
                            // the free player-owned stock.
                            int needed = blueprintpath.Count() * recipes.Count();
                            if (needed > avail){
                                warn = true;
                            }
                            text += $"{type.localizedName}: {needed}/{avail} \n";
                        }
                    }
                }
                sizePreview.SetWarning(warn);
                sizePreview.text = text;
            }
        }

        [NotNull]
        public override GameObject CreateCursorObject(){
            return new GameObject(GetType().Name + " preview");
        }

        /// <summary>
        /// Picks the orthogonal neighbour of the cursor's grid cell on the axis where the cursor
        /// sits farthest from the rounded position. Example: a cursor at x 3.3, z 5.1 has offsets
        /// 0.3 and 0.1, so x wins and tile 4, 5 is returned. A cursor at 3.1, 4.8 has a z offset of
        /// -0.2, which wins and gives tile 3, 4. Ties and zero offsets go to the z branch, stepping
        /// toward positive z.
        /// </summary>
        [CanBeNull]
        protected virtual Tile MouseBiasTile(){
            float xDif = MouseController.cursorpos.x - Mathf.Round(MouseController.cursorpos.x);
            float yDif = MouseController.cursorpos.z - Mathf.Round(MouseController.cursorpos.z);
            if (Mathf.Abs(xDif) > Mathf.Abs(yDif)){
                xDif = xDif < 0 ? -1 : 1;
                float x = Mathf.Round(MouseController.cursorpos.x) + xDif;
                float y = Mathf.Round(MouseController.cursorpos.z);
                return TileManager.Get(x, y);
            }
            yDif = yDif < 0 ? -1 : 1;
            float x2 = Mathf.Round(MouseController.cursorpos.x);
            float y2 = Mathf.Round(MouseController.cursorpos.z) + yDif;
            return TileManager.Get(x2, y2);
        }

        public virtual bool NeedsToBuildNode([NotNull] TPart tp){
            return true;
        }

        public override void OnSelect(GameObject _go, [CanBeNull] IEnumerable<Tile> tiles){
            // Building needs both a target and a start. Without either, or without a path, the
            // input is cancelled and OnFinishNoNextNode runs.
            if (targetTile != null && start != null){
                if (previewgo != null){
                    ClearBlueprint(previewgo);
                }
                if (start == null){
                    throw new NullReferenceException(nameof(start));
                }
                IEnumerable<TPart> path = GetPath(start.tile, targetTile, start.except);
                if (path != null){
                    List<List<GameObject>> ingredients = null;
                    List<string> parts = BuildRecipe();
                    if (parts != null){
                        // Requests one ingredient set per part that NeedsToBuildNode accepts. A
                        // null result means stock falls short, so the player is told the recipe's
                        // ingredient names and nothing is built.
                        ingredients = recipeUtil.GetIngredientsForMultipleRecipes(parts, path.Count(NeedsToBuildNode));
                        if (ingredients == null){
                            string missingRecipe =
                                parts.Select(o => objectTypeRepo.Get(o).localizedName).Cat(", ");
                            signalBus.Fire(
                                new Signal.EventHappened(localization.Get("Message.Ingredients.Missing", missingRecipe),
                                    IconName(), null, null, MessageInfo.EJingle.Negative));
                            return;
                        }
                    }
                    foreach (TPart tp in path){
                        GameObject node = BuildNode(tp);
                        if (node == null){
                            Debug.Log("node go is null");
                            continue;
                        }
                        DoDebugBuild.LogSpawn(node.GetObjectType().name, Mathf.RoundToInt(node.SafePosition().x),
                            Mathf.RoundToInt(node.SafePosition().z),
                            Mathf.RoundToInt(node.SafeRotation().eulerAngles.y), 0);
                        if (ingredients != null){
                            // Each built node uses up the first remaining ingredient set, and the
                            // objects in it are destroyed.
                            List<GameObject> ing = ingredients.First();
                            if (ing == null){
                                throw new NullReferenceException(nameof(ing));
                            }
                            ingredients.Remove(ing);
                            foreach (GameObject ingredient in ing){
                                objectDestroyer.Destroy(ingredient, true);
                            }
                        }
                        signalBus.Fire(new Signal.SmokeCloudEvent(node.SafePosition(), 0f, "MineCloud"));
                        if (tp == path.Last())
                            signalBus.Fire(new Signal.SoundEvent("Construct", node));
                    }
                    roadNetworkManager.CleanDuplicateRoads();
                    TPart last = path.Last();
                    if (last == null){
                        throw new NullReferenceException(nameof(last));
                    }
                    // Up to three of the last path tiles become the next segment's excluded tiles,
                    // so its route cannot run back over the end just built.
                    List<Tile> except = new List<Tile>();
                    if (path.Count() >= 1){
                        except.Add(path.ElementAt(path.Count() - 1).NN("?").GetTile());
                    }
                    if (path.Count() >= 2){
                        except.Add(path.ElementAt(path.Count() - 2).NN("?").GetTile());
                    }
                    if (path.Count() >= 3){
                        except.Add(path.ElementAt(path.Count() - 3).NN("?").GetTile());
                    }
                    targetNextTile = MouseBiasTile();
                    // If the cursor leans onto one of those tiles, the next start moves straight
                    // ahead of the last part. For example, second-to-last at 2, 5 and last at 3, 5
                    // give 4, 5. With one part, or when the override returns false, the bias tile
                    // stays.
                    if (except.Contains(targetNextTile)){
                        if (path.Count() >= 2 && PreventOverlapOnNextTile()){
                            Quaternion nextTileLook =
                                Quaternion.LookRotation((Vector3) last.GetTile() -
                                                        path.ElementAt(path.Count() - 2).NN("?").GetTile(),
                                    Vector3.up);
                            targetNextTile = TileManager.Get(last.GetTile() + nextTileLook * Vector3.forward);
                        }
                    }
                    Vector3 look = Quaternion.LookRotation((Vector3) targetNextTile - last.GetTile(), Vector3.up).eulerAngles;
                    if (targetNextTile != null){
                        Init(new StartPosRot(targetNextTile, Mathf.RoundToInt(look.y), last.GetHigh(), except));
                    }
                    return;
                }
            }
            inputManager.Cancel();
            OnFinishNoNextNode();
        }

        /// <summary>
        /// Subclasses return false to keep the bias tile as the next start even when it is one of
        /// the last built tiles.
        /// </summary>
        protected virtual bool PreventOverlapOnNextTile(){
            return true;
        }

        /// <summary>
        /// The preview is only rebuilt when something changed, because each rebuild runs the path
        /// finder and recreates every preview part.
        /// </summary>
        public override void UpdateBlueprint(GameObject preview){
            if (preview == null){
                throw new ArgumentNullException(nameof(preview));
            }
            if (start == null){
                throw new NullReferenceException(nameof(start));
            }
            if (mouseController == null){
                throw new NullReferenceException(nameof(mouseController));
            }
            previewgo = preview;
            Tile newBiasTile = MouseBiasTile();
            if (mouseController == null){
                throw new NullReferenceException(nameof(mouseController));
            }
            if (mouseController.hovertile == null){
                return;
            }
            if (targetTile != mouseController.hovertile || targetNextTile != newBiasTile || !valid){
                valid = true;
                ClearBlueprint(preview);
                if (mouseController == null){
                    throw new NullReferenceException(nameof(mouseController));
                }
                if (mouseController.hovertile == null){
                    throw new NullReferenceException($"{nameof(mouseController)}.{nameof(mouseController.hovertile)}");
                }
                SetTarget(mouseController.hovertile, newBiasTile);
                if (targetTile != null){
                    if (start == null){
                        throw new NullReferenceException(nameof(start));
                    }
                    // Stored for Update's ingredient totals. A null path leaves the preview empty
                    // and the totals blank.
                    blueprintpath = GetPath(start.tile, targetTile, start.except);
                    if (blueprintpath != null){
                        foreach (TPart tp in blueprintpath){
                            BuildBlueprint(tp, preview);
                        }
                    }
                }
            }
        }

        public void SetTarget([NotNull] Tile _targetTile, [CanBeNull] Tile _biasTile){
            targetTile = _targetTile;
            targetNextTile = _biasTile;
        }

        /// <summary>
        /// Keeps the route's tiles in order and pairs each tile with the next one, using
        /// targetNextTile for the last. A tile with no successor adds nothing, so without a bias
        /// tile the final tile gets no part. Rotation and height start from start and pass through
        /// every ProcessPathNode call.
        /// </summary>
        [CanBeNull]
        private IEnumerable<TPart> GetPath(Tile startTile, Tile target, [NotNull] IEnumerable<Tile> except){
            if (startTile == null){
                throw new ArgumentNullException(nameof(startTile));
            }
            if (target == null){
                throw new ArgumentNullException(nameof(target));
            }
            List<TNode> path = GetPathFinder().FindWay(startTile, target, except);
            if (path == null){
                return null;
            }
            List<Tile> tiles = path.Where(e => e != null).Select(e => e.GetTile()).ToList();
            if (start == null){
                return null;
            }
            List<TPart> ret = new List<TPart>();
            int lastrot = start.rot;
            bool high = start.high;
            for (int i = 0; i < tiles.Count; i++){
                Tile nextnode = i < tiles.Count - 1 ? tiles[i + 1] : targetNextTile;
                Tile node = tiles[i].NN(nameof(node));
                if (nextnode != null){
                    ProcessPathNode(node, nextnode, ret, ref lastrot, ref high);
                }
            }
            return ret;
        }
    }

    public class StartPosRot{
        [NotNull]
        public readonly Tile tile;

        public readonly int rot;
        public readonly bool high;
        [NotNull]
        public readonly List<Tile> except;

        public StartPosRot([NotNull] Tile tile, int rot, bool high, [NotNull] List<Tile> except){
            this.tile = tile;
            // The remainder keeps its sign, so -90 stays -90 and 450 becomes 90.
            this.rot = rot % 360;
            this.high = high;
            this.except = except ?? throw new ArgumentNullException(nameof(except));
            // The tile one step behind the heading is added to the caller's list itself, so the
            // route cannot begin by turning back. For example, heading 0 excludes the tile one
            // step toward negative z.
            Tile tmp = TileManager.Get(tile + Quaternion.Euler(0, rot, 0) * Vector3.back);
            except.Add(tmp);
        }
    }
}
