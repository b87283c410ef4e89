using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Recommendations
{
    [Bind(Bind.From.New, Bind.As.Single, false, null, null, 1, false)]
    public class RecommendationSystemDisplay
    {
        [Inject, NotNull]
        private RecommendationSystem recommendationSystem;

        [Inject, NotNull]
        private Localization localization;

        [Inject, NotNull]
        private UIRepo uiRepo;

        [Inject, NotNull]
        private ObjectTypeRepo objectTypeRepo;

        [Inject, NotNull]
        private TagRepo tagRepo;

        [Inject, NotNull]
        private MapInfo mapInfo;

        [Inject, NotNull]
        private IconParser iconParser;

        [Inject, NotNull]
        private InputManager inputManager;

        /// <summary>
        /// Holds a title label and an icon grid for each shown recommendation, and both maps are
        /// keyed by the same RecommendationInfo.
        /// </summary>
        [NotNull] private readonly Dictionary<RecommendationInfo, GameObject> dictionary = new Dictionary<RecommendationInfo, GameObject>();
        [NotNull] private readonly Dictionary<RecommendationInfo, GameObject> titledictionary = new Dictionary<RecommendationInfo, GameObject>();

        public GameObject Container;

        /// <summary>
        /// Returns early when the panel already exists or the map disables recommendations.
        /// Container then stays null and Add shows nothing.
        /// </summary>
        public void Init()
        {
            if (Container != null)
            {
                return;
            }

            if (mapInfo.CI<DisableRecommendations>() != null)
            {
                return;
            }

            WinLossTracker wlt = UnityEngine.Object.FindObjectOfType<WinLossTracker>().NN("WinLossTracker");
            if (wlt == null)
            {
                throw new NullReferenceException("wlt");
            }

            // Reuses the objective-group prefab under the win/loss tracker, and its Help and
            // IntroText children are destroyed below.
            Container = UnityEngine.Object.Instantiate(wlt.prefabObjectiveGroup, wlt.transform).NN("waveGroup");
            Container.GetComponentInChildrenNotNull<TMPro.TextMeshProUGUI>().text =
                localization.Get("UI.Recommendations");
            if (Container == null)
            {
                throw new NullReferenceException("Container");
            }

            Transform t = Container.transform.NN();
            UnityEngine.Object.Destroy(t.Find("Help").NN().gameObject);
            UnityEngine.Object.Destroy(t.Find("IntroText").NN().gameObject);
            wlt.enabled = true;
            Container.SetActive(true);
            FitterRemover.Setup(Container.NN());
            // Runs only after Container is set, because Add skips UI creation while it is null.
            recommendationSystem.InitCheck();
        }

        public void Add([NotNull] RecommendationInfo recommendationInfo)
        {
            IEnumerable<(string, int)> list = Util.ParseRecommendationString(recommendationInfo.Items);
            if (!list.Any())
            {
                UnityEngine.Debug.LogException(new Exception("empty recipestring"));
            }

            ObjectType type = objectTypeRepo.Get(list.First().Item1.NN());
            // Without a panel nothing is recorded, so Remove later finds no entries.
            if (Container == null)
            {
                return;
            }

            string title = localization.Get("Recommendation.Title", type.localizedName,
                recommendationInfo.Reward.ToString());
            if (!string.IsNullOrEmpty(recommendationInfo.Title))
            {
                title = localization.Get(recommendationInfo.Title) +
                        $" ({recommendationInfo.Reward} #Money#)";
            }

            GameObject? titleText = uiRepo.Label(Container).UIText(iconParser.Parse(title)).UITextEnableWrapping()
                .UITextWidth(350f);
            GameObject grid = uiRepo.IconGridContainer(Container, 1, 6);
            foreach ((string id, int amount) in list)
            {
                ObjectType type2 = objectTypeRepo.Get(id);
                string amountString = "";
                // A count of 1 gets no suffix and a count of 3 shows x3.
                if (amount > 1)
                {
                    amountString = $"x{amount}";
                }

                // The button stays active and clickable while fewer than amount are finished,
                // rechecked on each EverySecondSecond signal. Clicking starts placing that type.
                uiRepo.ButtonObjectType(grid, type2)
                    .UIActive(() => {
                        return tagRepo.AllByType(type2)
                                   .Count(e => e != null && !e.HasComponent<ConstructionJobCC>()) < amount;
                    }, typeof(Signal.EverySecondSecond))
                    .UIEnabled(() => {
                        return tagRepo.AllByType(type2)
                                   .Count(e => e != null && !e.HasComponent<ConstructionJobCC>()) < amount;
                    }, typeof(Signal.EverySecondSecond))
                    .UIText(amountString)
                    .UIAction(() => {
                        Build(type2);
                    });
            }

            // Dictionary.Add throws on a duplicate key, and the caller never re-adds a current
            // recommendation.
            dictionary.Add(recommendationInfo, grid);
            titledictionary.Add(recommendationInfo, titleText);
            Container.SetActive(true);
            UpdateSize();
        }

        private void Build([CanBeNull] ObjectType type)
        {
            // Types without buildingInfo are ignored.
            if (type?.buildingInfo != null)
            {
                DoBuild? doBuild = inputManager.SetAction(nameof(DoBuild)) as DoBuild;
                if (doBuild is null)
                {
                    throw new ArgumentNullException(nameof(doBuild));
                }

                doBuild.SetType(type);
            }
        }

        private void UpdateSize()
        {
            if (Container != null)
            {
                FitterRemover.Setup(Container);
                if (Container.transform.parent != null)
                {
                    FitterRemover.Setup(Container.transform.parent.gameObject);
                }
            }
        }

        /// <summary>
        /// Does nothing for a recommendation without entries, and the grid and title are removed
        /// independently.
        /// </summary>
        public void Remove([NotNull] RecommendationInfo recommendation)
        {
            if (dictionary.ContainsKey(recommendation))
            {
                UnityEngine.Object.Destroy(dictionary[recommendation]);
                dictionary.Remove(recommendation);
                UpdateSize();
            }

            if (titledictionary.ContainsKey(recommendation))
            {
                UnityEngine.Object.Destroy(titledictionary[recommendation]);
                titledictionary.Remove(recommendation);
                UpdateSize();
            }
        }

        /// <summary>
        /// Only hides the panel; existing entries and both maps are kept.
        /// </summary>
        public void Clear()
        {
            if (Container != null)
            {
                Container.SetActive(false);
            }
        }
    }
}
