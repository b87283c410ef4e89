/*
 * Drives one objective's line in the UI. Init binds the objective, turns the GameObject into a
 * button that moves the camera to the objective's target, and adds a help tooltip and a fade-in.
 * It then starts a coroutine that, about once per second, updates the objective, rewrites its text
 * and disables the line once it is done. A ClearWorldRequest signal, subscribed in Zenject's
 * Initialize and released in Dispose, disables the component so updates stop.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Objectives
{
    public class ObjectiveUpdater : MonoBehaviour, IInitializable, IDisposable
    {
        [Inject]
        [NotNull] private DiContainer Container;
        [Inject]
        [NotNull] private SignalBus signalBus;

        [InjectOptional]
        private CameraTarget cameraTarget;
        [InjectOptional]
        private Canvas canvas;
        [InjectOptional]
        private SelectionController selectionController;
        [InjectOptional]
        private WorldController worldController;

        [CanBeNull]
        public TextMeshProUGUI text;

        [NotNull]
        public AbstractObjective objective;

        public static bool GotoUsed;

        public void Init([NotNull] AbstractObjective _objective)
        {
            if (_objective == null)
            {
                throw new ArgumentNullException("_objective");
            }

            this.objective = _objective;
            // The flag is static and shared by all updaters, so the latest Init clears a click
            // made on any line.
            GotoUsed = false;
            this.text = this.GetComponent<TextMeshProUGUI>();

            InjectionChecker.CheckInjection(this);

            // enable button
            WelmeraButton myInit = this.gameObject.AddComponentNotNull<WelmeraButton>();
            myInit.activeColor = Color.white;
            // Objectives without a target still get a no-op action, so the button has an action
            // either way.
            if (this.objective.HasTarget())
            {
                this.gameObject.UIAction(this.Goto);
            }
            else
            {
                this.gameObject.UIAction((UnityAction) (() => { }));
            }

            LateInit();
            // Checking the done flag or a fresh Done() call makes an objective that is already
            // finished show as finished right away.
            if (this.objective.done || this.objective.Done())
            {
                this.OnDone();
            }

            this.StartCoroutine(this.CheckEverySecond());
        }

        private IEnumerator CheckEverySecond()
        {
            // Disabling the component does not stop a Unity coroutine, so the loop keeps running
            // after OnDone, and the enabled check in ExecuteUpdate is what halts the updates. The
            // loop ends once the component is destroyed.
            while (this != null)
            {
                float lastCheckTime = Time.unscaledTime;

                ExecuteUpdate();

                if (this.text != null)
                {
                    this.CheckDone();
                }

                // The wait uses unscaled time, so checks keep a one-second pace while the game is
                // paused or sped up.
                while (Time.unscaledTime < lastCheckTime + 1f)
                {
                    yield return null;
                }
            }
        }

        private void Goto()
        {
            GotoUsed = true;
            GameObject target = this.objective.Target();
            Debug.Log($"target = {target}");
            // Both a target and a CameraTarget are needed; selection is skipped when no
            // SelectionController is bound.
            if (target != null && this.cameraTarget != null)
            {
                if (this.selectionController != null)
                {
                    this.selectionController.SelectObject(target);
                }

                this.cameraTarget.Follow(target);
            }
        }

        [CanBeNull]
        private ToolTipInfo GenTooltip()
        {
            string text = objective.TextGen();
            // A null TextGen() yields no tooltip.
            return text == null ? null : new ToolTipInfo(text, this.objective.DescGen());
        }

        private void LateInit()
        {
            // add tooltip on help layer only
            if (this.canvas != null)
            {
                Container.InstantiateComponent<ToolTipShower>(this.gameObject).Init(GenTooltip, "Help");
            }

            WelmeraThreadDispatcher.Register(Util.FadeIn(this.gameObject));
            ExecuteUpdate();
        }

        private void CheckDone()
        {
            if (this != null && this.objective.done)
            {
                this.OnDone();
            }
        }

        private void OnDone()
        {
            if (this.text == null)
            {
                return;
            }

            // The text component sits on this GameObject, so this finds the button added in Init.
            WelmeraButton btn = this.text.GetComponent<WelmeraButton>();
            if (btn != null)
            {
                btn.hasAction = false;
                btn.SetButtonEnabled(false);
            }

            this.enabled = false;
        }

        private void ExecuteUpdate()
        {
            if (!this.enabled)
            {
                return;
            }

            // While IsLeaving is set, the objective's Update() is not run and the text is left as
            // it is.
            if (this.worldController != null && this.worldController.IsLeaving)
            {
                return;
            }

            this.objective.Update();

            if (this.text != null)
            {
                // The TextMeshPro indent tag keeps wrapped lines aligned after the bullet.
                this.text.text = "• <indent=0.7ex>" + this.objective.TextGen() + "</indent>";
            }
        }

        public void Initialize()
        {
            signalBus.Subscribe<Signal.ClearWorldRequest>(this.OnClearWorld);
        }

        private void OnClearWorld()
        {
            if (this != null)
            {
                this.enabled = false;
            }
        }

        public void Dispose()
        {
            signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(this.OnClearWorld);
        }
    }
}
