/*
 * Watches one objective group and, once every objective in it is done, runs a finish sequence a
 * single time. The sequence plays a positive jingle, marks the group complete and tells the
 * watchdog, dims the text, shows the outro message, schedules FadeOut with a 1.5 delay and sends a
 * tutorial analytics step. Init must be called to bind the group and register the once-per-second
 * check with the EverySecondManager for this GameObject. The finished flag keeps later checks from
 * repeating the sequence.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Tracks and updates an ObjectiveGroup's UI.
    /// </summary>
    public class ObjectiveGroupUpdater : MonoBehaviour
    {
        [Inject]
        [NotNull] private Localization localization;
        [Inject]
        [NotNull] private ObjectiveWatchdog watchdog;
        [Inject]
        [NotNull] private SignalBus signalBus;
        [Inject]
        [NotNull] private EverySecondManager everySecondManager;

        [CheckInjection]
        [NotNull]
        public ObjectiveGroup objectiveGroup;

        private bool finished;

        /// <summary>
        /// Throwing on null means the per-second check never runs without a group.
        /// </summary>
        public void Init([NotNull] ObjectiveGroup og)
        {
            if (og == null)
            {
                throw new ArgumentNullException("og");
            }

            this.objectiveGroup = og;
            everySecondManager.Register(()=>
            {
                // Reads each objective's done field rather than calling Done(). All() is true on
                // an empty list, so a group with no objectives finishes on the first check, while
                // a null entry blocks completion.
                if (objectiveGroup.objectives.All( o => o != null && o.done))
                {
                    AllFinished();
                }
            }, this.gameObject, "ObjectiveGroupUpdater");
            InjectionChecker.CheckInjection(this);
        }

        private void AllFinished()
        {
            if(finished) return;
            finished = true;
            this.signalBus.Fire(new Signal.SoundEvent("JinglePositiveMessage"));
            // PublishFinish runs before the UI steps, so the group is marked complete and the
            // watchdog notified even if ShowTextField later throws for a missing text child.
            PublishFinish();
            CloseUI();
            TrackTutorials();
        }

        private void CloseUI()
        {
            ShowTextField();
            DisplayOutroText();
            this.gameObject.AddComponentNotNull<DelayedExecutor>().Init(1.5f, this.FadeOut);
        }

        private void FadeOut()
        {
            // The delayed call can arrive after this component is destroyed, and Unity's
            // overloaded null checks turn it into a no-op then.
            if (this != null && this.transform != null && this.gameObject != null)
            {
                WelmeraThreadDispatcher.Register(Util.FadeOut(this.gameObject));
            }
        }

        private void ShowTextField()
        {
            TextMeshProUGUI text = this.GetComponentInChildren<TextMeshProUGUI>();
            if (text == null)
            {
                throw new NullReferenceException("textfield");
            }

            // White at half alpha dims the finished group's text.
            text.color = new Color(1f, 1f, 1f, .5f);
        }

        private void DisplayOutroText()
        {
            if (this.objectiveGroup == null)
            {
                throw new NullReferenceException("objectiveGroup");
            }

            if (this.objectiveGroup.info.OutroText != null)
            {
                this.signalBus.Fire(new Signal.EventHappened(
                    this.localization.Get(this.objectiveGroup.info.OutroText), null, null, null,
                    MessageInfo.EJingle.Positive));
            }
        }

        private void TrackTutorials()
        {
            if (this.objectiveGroup == null)
            {
                throw new NullReferenceException("objectiveGroup");
            }

            // yield tutorial analytic events (only when a tutorial num is expicitly given)
            if (this.objectiveGroup.info.TutorialNum != -1)
            {
                // Unity Analytics receives TutorialNum as the step index and GroupID as the
                // tutorial id.
                AnalyticsEvent.TutorialStep(this.objectiveGroup.info.TutorialNum, this.objectiveGroup.info.GroupID);
            }
        }

        private void PublishFinish()
        {
            if (this.objectiveGroup == null) 
            {
                throw new NullReferenceException("objectiveGroup");
            }

            this.objectiveGroup.complete = true;
            this.watchdog.StartDelay();
            this.watchdog.OnGroupDone(this.objectiveGroup);
        }
    }
}
