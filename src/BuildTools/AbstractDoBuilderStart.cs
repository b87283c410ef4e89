/*
 * Lets the player pick where a path-building tool begins. Update tracks a height toggle and a
 * rotation changed in 90-degree steps, and UpdateBlueprint shows a marker on the hovered tile at
 * that height and rotation. OnSelect hands a StartPosRot for the tile to the execute action T
 * through Init. When multi-build is allowed and several tiles are selected,
 * ExecuteSimpleMultiBuild runs instead, and an unbuildable start tile cancels the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace BuildTools{
    public abstract class AbstractDoBuilderStart<T, UPart, UNode> : AbstractDo
        where T : AbstractDoBuilderExecute<UPart, UNode> where UPart : AbstractBuildPart
        where UNode : ITileNodeContainer{
        [Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;
        [Inject, NotNull] protected SimpleObjectCreator simpleObjectCreator;
        [Inject, NotNull] protected MouseController mouseController;
        [Inject, NotNull] protected BlueprintManager blueprintManager;
        [Inject, NotNull] protected BuildabilityChecker buildabilityChecker;
        /// <summary>
        /// Grows or shrinks by 90 per press without wrapping; StartPosRot reduces it modulo 360.
        /// </summary>
        protected int rotation;
        private bool high;

        protected abstract bool CanBuild([NotNull] Tile posrot);

        public override void Update(){
            if (Input.GetButtonDown("CycleVariation")){
                high = !high;
            }
            if (Input.GetButtonDown("RotateRight")){
                rotation += 90;
            }
            if (Input.GetButtonDown("RotateLeft")){
                rotation -= 90;
            }
        }

        [NotNull]
        public override GameObject CreateCursorObject(){
            return simpleObjectCreator.Create(objectTypeRepo.Get("IndicationArrow"));
        }

        [CanBeNull]
        private StartPosRot GetPosRot(){
            Tile hovertile = mouseController.hovertile;
            if (hovertile == null){
                return null;
            }
            return new StartPosRot(hovertile, rotation, high, new List<Tile>());
        }

        public override void Activate(){
            base.Activate();
            if (buildableOverlay != null)
                buildableOverlay.Activate(CanBuild);
        }

        public virtual bool AllowSimpleMultiBuild(){
            return false;
        }

        public virtual void ExecuteSimpleMultiBuild([NotNull] System.Collections.Generic.IEnumerable<Tile> tiles){
            
        }

        public override void OnSelect(GameObject _go, [CanBeNull] System.Collections.Generic.IEnumerable<Tile> tiles){
            if (buildableOverlay != null)
                buildableOverlay.Deactivate();
            StartPosRot posrot = GetPosRot();
            if (posrot != null){
                if (blueprintManager.blueprint != null)
                    UnityEngine.Object.Destroy(blueprintManager.blueprint);
                if (tiles != null && tiles.Count() > 1 && AllowSimpleMultiBuild()){
                    ExecuteSimpleMultiBuild(tiles);
                }
                else{
                    if (CanBuild(posrot.tile)){
                        // SetAction returns the new action, which gets its start here. Its
                        // UpdateBlueprint throws if no start has been set.
                        inputManager.SetAction<T>().Init(posrot);
                    }else{
                        inputManager.Cancel();
                    }
                }
            }
        }

        public override void UpdateBlueprint(GameObject blueprint){
            if (blueprint == null){
                throw new ArgumentNullException(nameof(blueprint));
            }
            StartPosRot posrot = GetPosRot();
            if (posrot == null){
                blueprint.SetActive(false);
                return;
            }
            blueprint.SetActive(true);
            if (blueprint.transform != null){
                // Raised 1 for high and 0.2 for low, the same heights the conveyor execute tool
                // uses for its preview arrows.
                blueprint.transform.position = posrot.tile + Vector3.up * (high ? 1f : 0.2f);
            }
            blueprintManager.SetRotation(posrot.rot);
        }
    }
}
