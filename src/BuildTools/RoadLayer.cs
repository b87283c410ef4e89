/*
 * Modal panel that adds one button for each object type with road info. Clicking a button records
 * that type, switches input to the road-build start action and fires TrackLayerStateChanged.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace BuildTools
{
    [Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
    public class RoadLayer : ModalPanel
    {
        [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
        [NotNull] public UnityEngine.GameObject container;
        [CanBeNull] public ObjectType roadType;

        public override bool DeactivateKeys => false;

        public override string ButtonID => "Road";

        public override bool DarkBackground => false;

        public void Start()
        {
            // Falls back to the panel's own GameObject when no container was assigned, so the
            // buttons always have a parent.
            if (container == null)
                container = gameObject;
            foreach (var type in objectTypeRepo.All.Where(t => t.roadInfo != null))
                uiRepo
                    .ButtonObjectType(container, type)
                    .UIAction(() => StartNewRoad(type));
        }

        public void StartNewRoad([NotNull] ObjectType type)
        {
            roadType = type;
            if (inputManager != null)
                inputManager.SetAction<DoRoadBuildStart>();
            signalBus.Fire<Signal.TrackLayerStateChanged>();
        }

        [NotNull]
        public ObjectType GetRoadType()
        {
            if (roadType == null) throw new NullReferenceException(nameof(roadType));
            return roadType;
        }
    }
}
