/*
 * Conveyor version of the execute tool. Every part is charged the straight belt's recipe, and
 * routes come from ConvBuildManager. ProcessPathNode chooses straight belts, raised belts, ramps
 * or distributors from the heading and the requested height. BuildNode clears each tile before
 * placing a part but keeps an existing belt that already matches. Preview arrows are children of
 * the preview object, and finishing without a next tile returns to DoConvBuildStart.
 */
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BuildTools{
    public class DoConvBuildExecute : AbstractDoBuilderExecute<ConvPart, ConvNode>{
        [Inject, NotNull] private ObjectDestroyer objectDestroyer;
        [Inject, NotNull] protected ConvBuildManager buildManager;
        [NotNull]
        private ObjectType convType;
        
        public override string HintText(){
            return localization.Get("UI.Conv.Hint");
        }

        [Inject]
        private void Init(){
            convType = objectTypeRepo.Get("ConveyorBeltStraight");
        }

        /// <summary>
        /// Ramps, distributors and raised belts are charged as straight belts, since only that
        /// recipe is read.
        /// </summary>
        public override List<string> BuildRecipe(){
            if (convType.buildingRecipeInfo == null){
                return null;
            }
            return Util.ParseRecipeString(convType.buildingRecipeInfo.Ingredients);
        }

        protected override void OnFinishNoNextNode(){
            inputManager.SetAction<DoConvBuildStart>();
        }

        protected override bool CanBuild(Tile tile){
            return buildabilityChecker.CanBuild(convType, tile, 0, true);
        }

        protected override IPathFinder<ConvNode> GetPathFinder(){
            return buildManager;
        }

        /// <summary>
        /// A belt at the same height and rotation is returned as it stands, and the caller still
        /// treats it as built. Belts at another height stay. Every other object met before a match
        /// is destroyed.
        /// </summary>
        protected override GameObject BuildNode([NotNull] ConvPart tp){
            List<GameObject> stuff = tp.tile.stuffOnTile.ToList();
            foreach (GameObject gameObject in stuff){
                bool destroy = true;
                ConveyorBeltCC conv = gameObject.GetComponent<ConveyorBeltCC>();
                if (conv != null){
                    if (!SameHeight(tp.high, conv)){
                        destroy = false;
                    }
                    if (SameHeight(tp.high, conv) && SameRotation(tp.rot, conv)){
                        return conv.gameObject;
                    }
                }
                Debug.Log($"tp.tile = {tp.tile} {conv} {destroy}");
                if (destroy){
                    objectDestroyer.Destroy(gameObject, true);
                }
            }

            return objectFactory.Create(objectTypeRepo.Get(tp.type), tp.tile.x, tp.tile.y, null, 0f, tp.rot);
        }

        private bool SameRotation(int rot, [NotNull] ConveyorBeltCC conv){
            if (conv.transform != null){
                return Mathf.Abs(conv.transform.rotation.eulerAngles.y - rot) < 0.1f;
            }
            return false;
        }

        protected override void ProcessPathNode(Tile tile, Tile nextnode, List<ConvPart> ret, ref int lastrot, ref bool high){
            // Heading toward the next tile, truncated to whole degrees; for example, a step toward
            // positive x gives 90.
            int rotd = (int) Quaternion.LookRotation((Vector3) nextnode - tile, Vector3.up).eulerAngles.y;
            // After the first part, a reversal is ignored. With lastrot 180 and a heading of 0,
            // DeltaAngle gives 180, which is over 100, so the part keeps 180.
            if (Mathf.DeltaAngle(rotd, lastrot) > 100 && ret.Any()){
                rotd = lastrot;
            }
            // Height only changes on a straight step, and the ramp sits on this tile. With
            // sollHigh true, high false and both headings 90, this tile gets ConveyorBeltRampUp
            // and the following tiles get ConveyorBeltHigh.
            if (sollHigh != high && lastrot == rotd){
                if (sollHigh){
                    ret.Add(new ConvPart(tile, "ConveyorBeltRampUp", rotd, false));
                }
                else{
                    ret.Add(new ConvPart(tile, "ConveyorBeltRampDown", rotd, false));
                }
                high = sollHigh;
            }
            else{
                bool atHeight = high;
                ConveyorBeltCC com = tile.stuffOnTile.Select(s => s.GetComponent<ConveyorBeltCC>()).FirstOrDefault(c => c != null && c.outs.Any() && SameHeight(atHeight, c));
                if (com != null && com.outs.Any() && SameHeight(high, com)){
                    ret.Add(new ConvPart(tile, high ? "ConveyorDistributorHigh" : "ConveyorDistributor", rotd, high));
                }
                else{
                    ret.Add(new ConvPart(tile, high ? "ConveyorBeltHigh" : "ConveyorBeltStraight", rotd, high));
                }
            }
            lastrot = rotd;
        }
        
        protected override void BuildBlueprint(ConvPart p, GameObject preview){
            simpleObjectCreator.Create(objectTypeRepo.Get("IndicationArrow"), p.tile.x, p.tile.y,p.high ? 1f : 0.2f, p.rot)
                .SetParent(preview);
        }
        
        public override void ClearBlueprint(GameObject preview){
            preview.ClearChildren();
        }

        /// <summary>
        /// Height is judged by the belt type's input height against 0.5; exactly 0.5 matches
        /// neither.
        /// </summary>
        private static bool SameHeight(bool high, [NotNull] ConveyorBeltCC conv){
            return high && conv.type.HeightIn > 0.5f || !high && conv.type.HeightIn < 0.5f;
        }
    }
}
