/*
 * Builds the objectives UI under this object. Each group gets an instantiated group prefab with
 * localized intro and main text, an injected ObjectiveGroupUpdater and a FitterRemover. The group
 * then gets one objective prefab per objective, each with an ObjectiveUpdater. Finally, this
 * object receives a ContentSizeFitter for vertical preferred size. Missing pieces throw at once
 * rather than leaving a half-built group silent.
 */
using System;
using JetBrains.Annotations;
using Objectives;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, scene: 1)]
public class WinLossTracker : MonoBehaviour
{
    //inject
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private DiContainer diContainer;

    public GameObject prefabObjective;
    public GameObject prefabObjectiveGroup;

    public void CreateUIForObjectiveGroup([NotNull] ObjectiveGroup og)
    {
        var gogroup = CreateObjectiveGroupGameObject(og);
        if (gogroup == null) throw new NullReferenceException("gogroup");
        CreateUIForObjectives(og, gogroup);
        // Uses Unity's overloaded null comparison, which is true once this component has been
        // destroyed.
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        if (!gameObject.HasComponent<ContentSizeFitter>())
            gameObject.AddSingleComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    private GameObject CreateObjectiveGroupGameObject(ObjectiveGroup og)
    {
        if (og == null) throw new NullReferenceException("og");
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        if (prefabObjectiveGroup == null) throw new NullReferenceException("prefabObjectiveGroup");
        var gogroup = Instantiate(prefabObjectiveGroup, gameObject.transform);
        if (gogroup == null) throw new NullReferenceException("gogroup");
        SetupStuff(og, gogroup);
        if (gogroup == null) throw new NullReferenceException("gogroup 2");
        gogroup.AddComponent<FitterRemover>();
        return gogroup;
    }

    private void SetupStuff([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup)
    {
        SetupIntroText(og, gogroup);
        SetupMainText(og, gogroup);
        SetupUpdater(og, gogroup);
    }

    private void SetupUpdater([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup)
    {
        // InstantiateComponent adds the updater to the group object and injects its dependencies.
        // Init runs before objectiveGroup is assigned.
        var ogup = this.diContainer.InstantiateComponent<ObjectiveGroupUpdater>(gogroup);
        ogup.Init(og);
        ogup.objectiveGroup = og;
    }

    private void SetupMainText([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup)
    {
        if (gogroup == null) throw new System.ArgumentNullException(nameof(gogroup));
        gogroup
            .transform.NN("?")
            .Find("MainText").NN("?")
            .GetComponent<TextMeshProUGUI>().NN("?")
            .text = this.localization.Get(og.info.Description);
    }

    private void SetupIntroText([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup)
    {
        if (gogroup == null) throw new System.ArgumentNullException(nameof(gogroup));
        // The prefab must have a child named IntroText. It is shown only for non-empty text, but
        // any non-null text is assigned, so an empty string is set yet hidden.
        gogroup
            .transform.NN("?")
            .Find("IntroText").NN("?")
            .gameObject.SetActive(!string.IsNullOrEmpty(og.info.IntroText));
        if (og.info.IntroText != null)
            gogroup
                .transform.NN("?")
                .Find("IntroText").NN("?")
                .GetComponent<TextMeshProUGUI>().NN("?")
                .text = this.localization.Get(og.info.IntroText);
    }

    private void CreateUIForObjectives
        ([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup)
    {
        if (gogroup == null) throw new System.ArgumentNullException(nameof(gogroup));
        foreach (var o in og.objectives)
        {
            if (o == null) throw new NullReferenceException("o");
            // Each objective prefab is parented under its group object. A null objective throws,
            // leaving the later objectives uncreated.
            var go = Instantiate(prefabObjective, gogroup.transform);
            var up = diContainer.InstantiateComponent<ObjectiveUpdater>(go);
            up.Init(o);
        }
    }
}
