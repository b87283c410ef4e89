/*
 * Models the conditions that make an actor happy or unhappy. Each ActorState holds a predicate
 * that is true while the condition is unmet, localization keys for the met and unmet text, and a
 * severity: -2 for basic needs, -1 for secondary ones. ActorStateCollection.Init builds the states
 * from the actor's needs, keyed by need-type name. The predicates are closures that run on every
 * query, so results track the live game state. Effect turns the active states into a happiness
 * multiplier, UpdateState caches it in Score, ToString renders rich text, and the Problematic
 * methods list the active states.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using System;
using Zenject;

/// <summary>
/// One condition. When isActive returns true the negativeEffect text applies, otherwise the
/// positiveEffect text. para is passed to localization as a format argument.
/// </summary>
public class ActorState
{
    [NotNull]
    public string para;

    [NotNull]
    public string positiveEffect;

    [NotNull]
    public string negativeEffect;

    [NotNull]
    public Func<bool> isActive;

    /// <summary>
    /// Severity: -2 marks a basic need and -1 a secondary need. Effect, ToString and the
    /// Problematic methods select on these values.
    /// </summary>
    public int effect;

    /// <summary>
    /// A state whose minTier is above the current campaign Tier is shown greyed out and does not
    /// lower a -1 result.
    /// </summary>
    public readonly int minTier;

    public ActorState
    (
        int _effect, 
        [NotNull] Func<bool> _isActive, 
        [NotNull] string _positiveEffect, 
        [NotNull] string _negativeEffect,
        [NotNull] string _para = "",
        int minTier = 1
    )
    {
        if (_isActive == null) throw new ArgumentNullException(nameof(_isActive));
        isActive = _isActive;
        positiveEffect = _positiveEffect;
        negativeEffect = _negativeEffect;
        para = _para;
        this.minTier = minTier;
        effect = _effect;
    }
}



public class ActorStateCollection : List<ActorState>
{
    [Inject, NotNull]
    private Localization localization;

    [InjectOptional, CanBeNull]
    private IconParser iconParser;

    [Inject, NotNull]
    private DecorationEvaluator decorationEvaluator;

    [Inject, NotNull]
    private TagRepo tagRepo;

    [InjectOptional, CanBeNull]
    private CampaignProgress campaignProgress;

    [NotNull]
    private ActorCC actor;

    private float _Score;

    public float Score => _Score;

    /// <summary>
    /// Without an injected CampaignProgress the tier is 1, so states with minTier 2 never count.
    /// </summary>
    public float Tier => campaignProgress != null ? campaignProgress.Tier : 1;

    /// <summary>
    /// Appends to the list, so every call adds another set of states.
    /// </summary>
    [NotNull]
    public ActorStateCollection Init([NotNull]ActorCC _actor)
    {
        if (_actor == null) throw new ArgumentNullException(nameof(_actor));

        actor = _actor;

        // Each lambda captures the loop variable need. C# gives each foreach iteration a fresh
        // variable, so each closure reads its own need.
        foreach (Need need in actor.needCollection.needs)
        {
            if (need.needtype == null)
            {
                throw new NullReferenceException(nameof(need.needtype));
            }

            switch (need.needtype.name)
            {
                case "Sleep":
                    Add(new ActorState(
                        -2,
                        () => need.fulfillment < need.needtype.criticalBelow,
                        "ActorState.Rested",
                        "ActorState.Tired"
                    ));
                    break;

                case "Drink":
                    Add(new ActorState(
                        -2,
                        () => need.fulfillment < need.needtype.criticalBelow,
                        "ActorState.NotThirsty",
                        "ActorState.Thirsty"
                    ));

                    // The predicate calls GetFavoriteDrink again on every check, but the para name
                    // and the minTier are fixed from the favorite at Init time. If there is no
                    // favorite, para is "?" and minTier is 1.
                    Add(new ActorState(
                        -1, () => !tagRepo.ThingExists(actor.GetFavoriteDrink()),
                        "ActorState.FavoriteDrink.Yes",
                        "ActorState.FavoriteDrink.No", actor.GetFavoriteDrink()?.localizedName ?? "?",
                        actor.GetFavoriteDrink()?.baseInfo.Tier ?? 1
                    ));
                    break;


                case "Food":
                    Add(new ActorState(
                        -2,
                        () => need.fulfillment < need.needtype.criticalBelow,
                        "ActorState.Saturated",
                        "ActorState.Hungry"
                    ));

                    Add(new ActorState(
                        -1,
                        () => !tagRepo.ThingExists(actor.GetFavoriteFood()),
                        "ActorState.FavoriteFood.Yes",
                        "ActorState.FavoriteFood.No",
                        actor.GetFavoriteFood()?.localizedName ?? "?",
                        actor.GetFavoriteFood()?.baseInfo.Tier ?? 1
                    ));

                    break;

                case "Social":
                    Add(new ActorState(
                        - 1,
                        () => need.fulfillment < need.needtype.criticalBelow,
                        "ActorState.Hasinteracted",
                        "ActorState.Notinteracted"
                    ));

                    // Unlike drink and food, this check also requires the favorite activity to be
                    // built, not only to exist.
                    Add(new ActorState(
                        -1,
                        () => !tagRepo.ThingExistsAndIsBuilt(actor.GetFavoriteLeisureActivity()),
                        "ActorState.FavoriteLeisureActivity.Yes",
                        "ActorState.FavoriteLeisureActivity.No",
                        actor.GetFavoriteLeisureActivity()?.localizedName ?? "?",
                        actor.GetFavoriteLeisureActivity()?.baseInfo.Tier ?? 1
                    ));

                    break;

                case "Housing":
                    Add(new ActorState(
                        -2,
                        () => actor.house == null,
                        "ActorState.Housed",
                        "ActorState.Nohouse"
                    ));

                    // Active when the actor has no house or its HousingQuality is below 3. With
                    // minTier 2 it affects happiness only from tier 2 on.
                    Add(new ActorState(
                        -1,
                        () => actor.house == null || actor.house.type.HousingQuality < 3,
                        "ActorState.HouseQuality.High",
                        "ActorState.HouseQuality.Low",
                        "",
                        2
                       ));

                    Add(new ActorState(
                        -1,
                        () => !decorationEvaluator.HasDecoration(actor),
                        "ActorState.GoodDecoration",
                        "ActorState.BadDecoration",
                        "",
                        2
                    ));


                    // Uses the built check with the actor's favorite decoration and reuses the
                    // leisure-activity localization keys.
                    Add(new ActorState(
                        -1,
                        () => !tagRepo.ThingExistsAndIsBuilt(actor.GetFavoriteDecoration()),
                        "ActorState.FavoriteLeisureActivity.Yes",
                        "ActorState.FavoriteLeisureActivity.No",
                        actor.GetFavoriteDecoration()?.localizedName ?? "?",
                        actor.GetFavoriteDecoration()?.baseInfo.Tier ?? 1
                    ));
                    break;

                // Need types not listed here add no states.
                default:
                    break;
            }
        }

        return this;
    }

    /// <summary>
    /// Returns an empty string when no IconParser is injected. Otherwise it lists basic needs, then
    /// secondary needs, and ends with the multiplier.
    /// </summary>
    public override string ToString()
    {
        string s = "";


        if (iconParser == null)
        {
            return s;
        }

        s += $"{localization.Get("ActorState.Title.BasicNeeds")}<br>";

        foreach (ActorState state in this.Where(e => e != null && e.effect == -2))
        {
            // isActive is evaluated twice per state, once for the icon and once for the text.
            string icon = state.isActive() ? "#unhappy" : "#happy";
            string desc = localization.Get(state.isActive() ? state.negativeEffect : state.positiveEffect, state.para);
            s += iconParser.Parse($"{icon} {desc}") + "<br>";
        }

        s += "<br>";
        s += $"{localization.Get("ActorState.Title.SecondaryNeeds")}<br>";

        foreach (ActorState state in this.Where(e => e != null && e.effect == -1))
        {
            string icon = state.isActive() ? "#unhappy" : "#happy";
            string desc = localization.Get(state.isActive() ? state.negativeEffect : state.positiveEffect, state.para);


            if (state.minTier <= Tier)
            {
                s += iconParser.Parse($"{icon} {desc}") + "<br>";
            }
            else
            {
                // Secondary states above the current tier get no icon, three spaces of indent and
                // reduced alpha, and they are shown whichever way the predicate goes.
                s += $"<alpha=#55>{iconParser.Parse($"   {desc}")}<alpha=#FF><br>";
            }
        }

        // Reads Effect through actor.stateCollection rather than from this instance.
        s += $"<br>##Happiness: x{actor.stateCollection.Effect}";
        return s;
    }


    /// <summary>
    /// Gives 0.66 if any active state has effect -2 or lower, with no tier check. Failing that, it
    /// gives 1.0 if any active state of -1 or lower is within the tier. Otherwise it gives 1.4. For
    /// example, a thirsty actor gets 0.66, and a well-supplied actor whose favorite food is missing
    /// gets 1.0.
    /// </summary>
    private float Effect
    {
        get
        {
            if (this.Any((s) => s != null && s.isActive() && s.effect <= -2))
            {
                return .66f;
            }

            if (this.Any((s) => s != null && s.isActive() && s.minTier <= Tier && s.effect <= -1))
            {
                return 1f;
            }

            return 1.4f;
        }
    }

    /// <summary>
    /// Returns a lazy query, so the predicates run again each time it is enumerated. Unlike Effect,
    /// it filters by minTier.
    /// </summary>
    public IEnumerable<ActorState> Problematic()
    {
        return this.Where(s => s != null && s.isActive() && s.effect <= -2 && s.minTier <= Tier);
    }

    /// <summary>
    /// Matches effect exactly -1 among active states within the tier.
    /// </summary>
    public IEnumerable<ActorState> Problematic2()
    {
        return this.Where(s => s != null && s.isActive() && s.effect == -1 && s.minTier <= Tier);
    }

    /// <summary>
    /// Score is a snapshot. It stays at the float default 0 until the first call, and it goes stale
    /// until the next one.
    /// </summary>
    public void UpdateState()
    {
        _Score = this.Effect;
    }
}
