/*
 * Modal panel for track tools. Start makes sure an indication arrow exists, creating it from the
 * IndicationArrow type through the factory when unset. It then adds three icon buttons: start a
 * new track, or place one of two semaphore types. OnEnable and OnDisable show and hide the arrow
 * along with the panel. The semaphore buttons switch input to the DoBuild action and give it the
 * matching object type. Starting a track switches to the track-build start action and fires
 * TrackLayerStateChanged.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine.Events;
using Zenject;

namespace BuildTools
{
    [Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true)]
    public class TrackLayer : ModalPanel
    {
        public override bool DeactivateKeys => false;

        public override string ButtonID => "Track";

        public override bool DarkBackground => false;

        [NotNull] public UnityEngine.GameObject container;

        [NotNull] private UnityEngine.GameObject IndicationArrow;

        [Inject] [NotNull] private ObjectFactory objectFactory = default!;

        [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo = default!;

        /// <exception cref="NullReferenceException"><see cref="IndicationArrow"/> is <see langword="null"/>.</exception>
        public void Start()
        {
            if (IndicationArrow == null)
                IndicationArrow = objectFactory.Create(objectTypeRepo.Get("IndicationArrow"), 0, 0);
            // Throws when the factory returned null, so a missing arrow type shows up at Start
            // rather than passing silently.
            if (IndicationArrow == null) throw new NullReferenceException($"{nameof(IndicationArrow)}");
            if (container == null)
                container = gameObject;
            uiRepo
                .ButtonIcon(container)
                .UIIcon("tracksGen")
                .UIAction(StartNewTrack)
                .UITooltip("UI.TrackLayer.Start");
            uiRepo
                .ButtonIcon(container)
                .UIIcon("tracksSemaphore")
                .UIAction(GoSemaphore)
                .UITooltip("UI.TrackLayer.Semaphore1");
            uiRepo
                .ButtonIcon(container)
                .UIIcon("tracksSemaphore")
                .UIAction(GoSemaphorePre)
                .UITooltip("UI.TrackLayer.Semaphore2");
        }

        private void OnDisable()
        {
            if (IndicationArrow != null)
                IndicationArrow.SetActive(false);
        }

        private void OnEnable()
        {
            if (IndicationArrow != null)
                IndicationArrow.SetActive(true);
        }

        private void GoSemaphore()
        {
            // With no input manager nothing happens. The else belongs to the inner if, so it
            // throws only when SetAction("DoBuild") returns something other than a DoBuild.
            if (inputManager != null)
                if (inputManager.SetAction("DoBuild") is DoBuild doBuild)
                    doBuild.SetType(objectTypeRepo.Get("TracksSemaphore"));
                else throw new ArgumentNullException(nameof(doBuild));
        }

        /// <summary>
        /// Same flow as GoSemaphore, placing the TracksSemaphorePre type instead.
        /// </summary>
        private void GoSemaphorePre()
        {
            if (inputManager != null)
                if (inputManager.SetAction("DoBuild") is DoBuild doBuild)
                    doBuild.SetType(objectTypeRepo.Get("TracksSemaphorePre"));
                else throw new ArgumentNullException(nameof(doBuild));
        }

        /// <summary>
        /// The signal is fired even when there is no input manager, so listeners refresh either
        /// way.
        /// </summary>
        private void StartNewTrack()
        {
            if (inputManager != null)
                inputManager.SetAction<DoTrackBuildStart>();
            signalBus.Fire<Signal.TrackLayerStateChanged>();
        }
    }
}
