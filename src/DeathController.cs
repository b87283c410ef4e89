/*
 * Fades a dead object out and then destroys it. On start it plays the Dead animation if the object
 * has one and removes its navigation agent. Each frame then raises progress and lowers opacity to
 * match.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

[Serializable]
public class DeathController : MonoBehaviour, ISerializeComponent, IDynamicRepo
{
    [Inject]
    [NotNull]
    ObjectDestroyer objectDestroyer;

    [Inject]
    [NotNull]
    TransparencyManager transparencyManager;

    public float deathProgress;
    /// <summary>
    /// At 0.5 per second, progress reaches 1 and the object is destroyed after two seconds.
    /// </summary>
    public float deathPerSecond = 0.5f;

    void Start()
    {
        var ac = this.gameObject.GetComponent<AnimationCC>();
        if (ac != null)
        {
            ac.SetAnimation("Dead");
        }

        _ = this.gameObject.SafeRemoveComponent<NavMeshAgent>();
    }

    void Update()
    {
        this.deathProgress += this.deathPerSecond * Time.deltaTime;
        var transparency = 1f - this.deathProgress;
        this.transparencyManager.MakeTransparent(this.gameObject, in transparency);
        if (this.deathProgress >= 1f)
        {
            this.objectDestroyer.Destroy(this.gameObject);
        }
    }
}
