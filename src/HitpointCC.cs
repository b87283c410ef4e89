/*
 * Tracks an object's current hit points and a trailing value for the damage display, and handles
 * damage, regeneration while sleeping, and death. Every change goes through ChangeHitpoints, which
 * fires HitpointsChanged and mirrors the value into the actor's Health need. Damage stores the
 * pre-hit value in oldhitpoints, and Update then lowers it so the yellow trail in HealthBarUI
 * shrinks. When hit points reach zero, Die kills the actor and hands its removal to a
 * DeathController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenject;

using System;
using JetBrains.Annotations;

[Serializable]
public class HitpointCC : WorldObjectController<HitpointInfo>
{
    [Inject, NotNull] ObjectDestroyer objectDestroyer;
    [Inject, NotNull] PopupFactory popupFactory;
    [Inject, NotNull] DiContainer diContainer;
    [Inject, NotNull] PlayerSettings playerSettings;
    [Inject, NotNull] Localization localization;
    [Inject, NotNull] EverySecondManager everySecondManager;
    [Inject, NotNull] SignalBus signalBus;
    [InjectOptional, CanBeNull] UIRepo uiRepo;


    /// <summary>
    /// Copies each service from the prebuilt InjectionFastPath in place of attribute injection.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        objectDestroyer = injectionFastPath.objectDestroyer;
        popupFactory = injectionFastPath.popupFactory;
        diContainer = injectionFastPath.diContainer;
        playerSettings = injectionFastPath.playerSettings;
        localization = injectionFastPath.localization;
        everySecondManager = injectionFastPath.everySecondManager;
        signalBus = injectionFastPath.signalBus;
        uiRepo = injectionFastPath.uiRepo;
    }

    public int hitpoints;

    public float oldhitpoints;

    [CanBeNull]
    public ActorCC actor;
    [CanBeNull]
    public CombatRobotCC robot;

    /// <summary>
    /// The float cast avoids integer division; 25 of 50 hit points gives 0.5.
    /// </summary>
    public float Health => (float)hitpoints / type.MaxHitpoints;
    public float OldHealth => oldhitpoints / type.MaxHitpoints;

    public override void Init(HitpointInfo _type, ObjectType _objectType)
    {
        base.Init(_type, _objectType);

        oldhitpoints = hitpoints = type.MaxHitpoints;

    }



    void Start()
    {
        if (type == null) throw new NullReferenceException("type"); ;

        // Either lookup may return null. The actor and robot fields decide which bar HealthBarUI
        // draws and whether Damage applies.
        actor = GetComponent<ActorCC>();
        robot = GetComponent<CombatRobotCC>();

        // A zero change only fires the signal and syncs the Health need with the starting hit
        // points.
        ChangeHitpoints(0);
        everySecondManager.Register(Regen, gameObject, "Regen");
    }

    void Regen()
    {
        if (this == null || actor == null || !actor.IsSleeping || hitpoints >= type.MaxHitpoints) return;
        // Regeneration is capped at the missing amount; at 48 of 50 with RegenPerSecond 5 it heals
        // 2, and the popup shows +2.
        int regen = Mathf.Min(type.RegenPerSecond, type.MaxHitpoints - hitpoints);
        ChangeHitpoints(regen);
        popupFactory.Create(gameObject.SafePosition(), Color.green, "+" + regen);
    }

    void Update()
    {
        if (hitpoints < oldhitpoints)
        {
            // The trail drops by 10 hit points per second of frame time while it is above the
            // current value.
            oldhitpoints -= Time.deltaTime * 10;
        }
    }

    public void Damage(int damage, bool crit = false)
    {
        // Objects without an ActorCC take no damage.
        if (this  == null || actor == null || transform == null || gameObject == null) return;
        
        signalBus.Fire(new Signal.SmokeCloudEvent(gameObject.SafePosition(), 0, "HitCloud"));

        if (playerSettings.HitAnimations)
        {
            WelmeraThreadDispatcher.Register(HitAnimation());
        }


        if (transform == null) throw new NullReferenceException("transform");
        if (actor == null) throw new NullReferenceException("actor");


        // Setting the trail to the pre-hit value makes the yellow segment show exactly this hit's
        // loss.
        oldhitpoints = hitpoints;
        ChangeHitpoints(-damage);

        if (actor == null) throw new NullReferenceException("actor");
        if (hitpoints <= 0 && actor.dead == false)
        {
            // Hit points are clamped to zero, and the dead check stops later hits from calling Die
            // again.
            hitpoints = 0;
            Die();
        }
    }



    void ChangeHitpoints(int change)
    {
        hitpoints += change;

        signalBus.Fire<Signal.HitpointsChanged>();

        if (actor != null)
        {
            // Fulfillment is a percentage; 25 of 50 hit points gives 50.
            Need h = actor.needCollection.SafeGet("Health");
            if (h != null)
                h.fulfillment = 100f * hitpoints / type.MaxHitpoints;
        }
    }

    void Die()
    {
        if (this == null || transform == null || gameObject == null) return;

        signalBus.Fire(new Signal.SmokeCloudEvent(gameObject.SafePosition(), 0, "HitCloud"));

        ActorCC actorCc = GetComponent<ActorCC>();
        if (actorCc != null)
        {
            // An existing DeathController means the death was already handled, so a repeated call
            // does nothing.
            if (actorCc.GetComponent<DeathController>() == null)
            {
                actorCc.Kill();
                DeathController deathController = diContainer.InstantiateComponent<DeathController>(gameObject);
                // Tougher objects decay more slowly: 50 maximum hit points gives about 0.71 per
                // second, and 100 gives 0.5.
                deathController.deathPerSecond = 1f / Mathf.Sqrt(type.MaxHitpoints) * 5f;

                signalBus.Fire<Signal.ActorDied>();

                // Only this component is destroyed; Regen and Damage compare this against null, so
                // they stop acting afterwards.
                Destroy(this);
            }
        }
    }

    IEnumerator HitAnimation()
    {
        yield return null;
        if (this != null)
            if (transform != null)
                transform.localScale = (11f / 12f) * transform.localScale;

        // The shrunken scale is held for about an eighth of a second, and multiplying by 12/11
        // afterwards restores the size from before the hit.
        float end = Time.time + 1f / 8f;
        while (Time.time < end)
        {
            yield return null;
        }

        if (this != null)
            if (transform != null)
                transform.localScale = (12f / 11f) * transform.localScale;
    }
}
