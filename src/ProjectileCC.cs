/*
 * Defines projectile data and a homing controller. Each frame the projectile turns toward
 * launchedat and moves Speed × deltaTime along its forward axis, so Speed 10 at 60 fps advances
 * about 0.17 per frame. Within hitdistance it destroys itself and applies Damage, rounded to an
 * integer, to the target's HitpointCC if there is one. Nothing happens while the target is unset
 * or destroyed.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation(@"A projectile fired from a weapon.", DocumentationAttribute.EInfoType.Actor)]
public class ProjectileInfo : ComponentInfo
{
    [Documentation(@"Damage done by projectile when hitting an enemy.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Damage;
    [Documentation(@"Speed in t/s at which projectile travels.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Speed;

    public override Type InstantiationType => typeof(ProjectileCC);
}

[Serializable]
public class ProjectileCC : WorldObjectController<ProjectileInfo>
{
    [Inject]
    [NotNull]
    private ObjectDestroyer objectDestroyer;
    
    public GameObject launchedat;
    /// <summary>
    /// Compared against squared distance, so 0.25 becomes a threshold of 0.0625.
    /// </summary>
    public float hitdistance = .25f;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        objectDestroyer = injectionFastPath.objectDestroyer;
    }

    private void Update()
    {
        if (this == null || launchedat == null) return;
        var launchedatTransform = launchedat.transform;
        if (launchedatTransform == null) throw new ArgumentNullException(nameof(launchedatTransform));
        if (transform == null) throw new NullReferenceException(nameof(transform));
        // Re-aiming every frame before moving makes the projectile follow a moving target.
        transform.LookAt(launchedatTransform.position);
        transform.position += Time.deltaTime * type.Speed * transform.forward;
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        if (ExtGameObject.Dist2(launchedat, gameObject) < hitdistance * hitdistance) Hit();
    }

    private void Hit()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        objectDestroyer.Destroy(gameObject);
        if (launchedat == null) throw new NullReferenceException(nameof(launchedat));
        // Damage is rounded to the nearest integer (2.5 rounds to 2). Targets without HitpointCC
        // take nothing.
        launchedat.GetComponent<HitpointCC>()?.Damage(Mathf.RoundToInt(type.Damage));
    }
}
