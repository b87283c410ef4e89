/*
 * Keeps a rolling set of active recommendations filled from a tier-sorted repository, and pays out
 * rewards when their item counts are met. A timer callback runs Check, which adds at most one new
 * recommendation per run and clears the display when none remain. It then moves each completed one
 * into the past list, adds its reward to money and fires message and victory signals. Completion
 * is judged by counting tagged objects of each listed type that have no construction job
 * component. The display is kept in step with each add and remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Recommendations
{
    [Bind(Bind.From.New, Bind.As.Single, true, null, null, 1, false)]
    public class RecommendationSystem
    {
        [Inject, NotNull]
        private CampaignProgress campaignProgress;

        [Inject, NotNull]
        private RecommendationRepository recommendationRepository;

        [Inject, NotNull]
        private RecommendationSystemDisplay recommendationSystemDisplay;

        [Inject, NotNull]
        private TagRepo tagRepo;

        [Inject, NotNull]
        private ObjectTypeRepo objectTypeRepo;

        [Inject, NotNull]
        private GlobalInfo globalInfo;

        [Inject, NotNull]
        private WorldController worldController;

        [Inject, NotNull]
        private Zenject.SignalBus signalBus;

        [Inject, NotNull]
        private Localization localization;

        [Inject, NotNull]
        private PlayerSettings playerSettings;

        [Inject]
        private void Init([NotNull] EveryFifthSecondManager everyFifthSecond)
        {
            // Check is registered with the five-second manager, so it keeps running without
            // outside calls.
            everyFifthSecond.Register(Check, null, nameof(RecommendationSystem));
        }

        /// <summary>
        /// Target size of the active list, read from player settings on every access.
        /// </summary>
        private int RecommendationCount => playerSettings.RecommendationCount.value;

        [NotNull, ItemNotNull] public readonly List<RecommendationInfo> currentRecommendations = new List<RecommendationInfo>();
        /// <summary>
        /// Past entries are excluded from later picks, so a completed recommendation is not offered
        /// again.
        /// </summary>
        [NotNull, ItemNotNull] public readonly List<RecommendationInfo> pastRecommendations = new List<RecommendationInfo>();

        private void Check()
        {
            // The display has no panel on a map that disables recommendations.
            if (!worldController.IsFinished || recommendationSystemDisplay.Container == null)
            {
                // Nothing happens until worldController reports finished and a display container
                // exists.
                return;
            }

            if (currentRecommendations.Count < RecommendationCount)
            {
                // Takes the first entry, in sorted order for the current tier, that is neither
                // past nor current. Only one is added per call, so with a count of 3 and an empty
                // list, filling takes three runs.
                RecommendationInfo? recommendationToAdd = recommendationRepository.Sorted(campaignProgress.Tier)
                    .Except(pastRecommendations)
                    .Except(currentRecommendations)
                    .FirstOrDefault();
                if (recommendationToAdd != null)
                {
                    currentRecommendations.Add(recommendationToAdd);
                    recommendationSystemDisplay.Add(recommendationToAdd);
                }
            }

            if (!currentRecommendations.Any())
            {
                recommendationSystemDisplay.Clear();
            }

            // Iterates over a copy because completed entries are removed from
            // currentRecommendations inside the loop.
            foreach (RecommendationInfo rec in currentRecommendations.ToList())
            {
                if (rec is null)
                {
                    continue;
                }
                if (!Completed(rec))
                {
                    continue;
                }

                pastRecommendations.Add(rec);
                currentRecommendations.Remove(rec);
                recommendationSystemDisplay.Remove(rec);

                // The reward is paid once, since the entry leaves the current list in the same
                // step.
                globalInfo.Money += rec.Reward;

                // Messages are fired only when the item string parses to a first entry with a
                // non-null type; the reward above is paid either way.
                if (Util.ParseRecommendationString(rec.Items).FirstOrDefault().Item1 != null)
                {
                    IEnumerable<(string, int)> items = Util.ParseRecommendationString(rec.Items);
                    ObjectType type = objectTypeRepo.Get(items.First().Item1.NN());
                    string title = localization.Get("Recommendation.Title", type.localizedName, rec.Reward.ToString());
                    if (!string.IsNullOrEmpty(rec.Title))
                    {
                        // A custom title replaces the default built from the first item's
                        // localized name.
                        title = localization.Get(rec.Title) + $" ({rec.Reward} #Money#)";
                    }

                    signalBus.Fire(new Signal.EventHappened(
                        localization.Get("Message.Recommendation.Complete", title, rec.Reward.ToString()), "Help",
                        null, null, MessageInfo.EJingle.Positive, true));
                    signalBus.Fire(new Signal.VictoryEvent("Help",
                        localization.Get("Message.Recommendation.Complete.VictoryScreen", title), false));
                }
            }
        }

        private bool Completed([NotNull] RecommendationInfo recommendation)
        {
            IEnumerable<(string, int)> list = Util.ParseRecommendationString(recommendation.Items);
            foreach ((string s, int x) in list)
            {
                ObjectType objectType = objectTypeRepo.Get(s);
                // Objects still carrying a ConstructionJobCC are not counted. For example, needing
                // 2 with 3 tagged, one of them under construction, gives 2 and passes.
                if (tagRepo.AllByType(objectType).Count(e => e != null && e.GetComponent<ConstructionJobCC>() == null) <
                    x)
                {
                    return false;
                }
            }

            // An empty item list counts as completed at once.
            return true;
        }

        public void InitCheck()
        {
            Check();
            // Each call adds at most one recommendation, so two calls can fill two slots and check
            // them straight away.
            Check();
        }
    }
}
