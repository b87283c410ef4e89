/*
 * Clones buildings and roads from the current selection. The attribute binds it as a single
 * instance in scene 1. Initialize subscribes to SelectionChanged and Dispose unsubscribes. When
 * the selection changes while alt is held, road types switch to the road-building action with the
 * same road type. Recipe buildings open the DoBuild action a frame later with the same type and
 * variation. Once the copy is placed, every ICloneableBuilding component on it copies its settings
 * from the original.
 */
namespace Base {
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, scene: 1)]
public class BuildingCloner : IInitializable, IDisposable {
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private InputUtil inputUtil;
    [Inject, NotNull] // ReSharper disable once NotNullMemberIsNotInitialized
    private InputManager inputManager;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private NextFrameManager5 nextFrameManager5;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private SelectionController selectionController;
    [Inject, NotNull] 
    private SignalBus signalBus;
    /// <summary>
    /// Optional binding. When it is absent, the road branch is skipped and the type is tested
    /// against the recipe branch instead.
    /// </summary>
    [Inject(Optional = true), CanBeNull]
    private BuildTools.RoadLayer roadLayer;


    
    private void OnSelect() {
        // Selections made without alt are ignored.
        if (inputUtil.alt()) {
            if (selectionController.SelectedObject != null) {
                CloneBuilding(selectionController.SelectedObject);
            }
            else {
                // A selected object takes priority. Otherwise only the road on the first selected
                // tile is considered.
                var tile = selectionController.SelectedTiles.FirstOrDefault();
                if (tile?.road != null) {
                    CloneBuilding(tile.road.gameObject);
                }
            }
        }
    }
    
    public void CloneBuilding([CanBeNull] GameObject? original) {
        if (original == null) {
            return;
        }

        // Objects without meta data are ignored.
        if (!original.HasMeta()) {
            return;
        }

        ObjectType type = original.GetObjectType();
        if (type.roadInfo != null && roadLayer != null) {
            roadLayer.roadType = type;
            // The current input action is cancelled before the road-building action is set.
            inputManager.Cancel(true);
            inputManager.SetAction<DoRoadBuildExecute>().Init(
                new BuildTools.StartPosRot(original.GetTile().NN("Tile"), 0, false, new List<Tile>()));
        }
        else if (type.recipeInfo != null) {
            // In demo mode, only types flagged as available in the demo can be cloned.
            if (type.AvailableInDemo || !DemoState.DEMO) {

                if (!type.baseInfo.CannotBuildDirectly) {
                    // The DoBuild action is set up inside a callback registered with
                    // nextFrameManager5, not immediately.
                    nextFrameManager5.Register(() => {
                        var doBuild = inputManager.SetAction("DoBuild") as DoBuild;
                        if (doBuild == null) {
                            throw new ArgumentNullException(nameof(doBuild));
                        }
                        // The callback gets the placed object and hands both objects to LateClone.
                        // The variation is copied from the original's prefab number, so the copy
                        // uses the same model variant.
                        doBuild.SetType(type, o => LateClone(original, o));
                        doBuild.variation = original.Meta().prefabNum;
                    });
                }
            }
        }
    }

    private void LateClone([CanBeNull] GameObject? original, [CanBeNull] GameObject? clone) {
        if (original != null && clone != null) {
            // Copying only runs when both the original and the clone still exist.
            var cccl = clone.GetComponents<ICloneableBuilding>().NN("?");
            foreach (var cc in cccl) {
                cc.CloneBuildingFrom(original);
            }
        }
    }

    public void Initialize() {
        signalBus.Subscribe<Signal.SelectionChanged>(OnSelect);
    }

    public void Dispose() {
        // TryUnsubscribe does not throw if the handler was never subscribed.
        signalBus.TryUnsubscribe<Signal.SelectionChanged>(OnSelect);
    }
}
}
