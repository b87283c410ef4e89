/*
 * Makes objects tagged with WindInfo sway as damped springs driven by scrolling Perlin noise.
 * WindSystem keeps the registered entities from its base class and, through a callback registered
 * with everySecondManager, copies the currently visible ones into WindClient records holding each
 * object's tilt, tilt speed and original yaw. Every frame Update advances each client's spring and
 * writes its rotation, so only objects in that visible list are animated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("Add to make item affected by wind.", DocumentationAttribute.EInfoType.Scenery)]
public class WindInfo : ComponentInfo
{
    public override Type SystemType => typeof(WindSystem);
}

internal class WindClient
{
    public Transform transform;

    /// <summary>
    /// Tilt around X and Z in degrees; speed is its rate of change.
    /// </summary>
    public Vector2 current;

    public Vector2 speed;

    public float rotationY;
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 11, false)]
public class WindSystem : AbstractSystem<WindInfo>
{
    public float Strength = 2.5f;
    public float RevertStrength = 0.75f;
    public float Dampening = 0.5f;
    public float Randomness = 0.5f;
    public float factorx = 1f;
    public float factorz = -4f;
    public float timescale = 0.4f;
    public float positionscale = 3f;

    [Inject, NotNull] private EverySecondManager everySecondManager;
    [NotNull] List<WindClient> visibleTransforms = new List<WindClient>();
    [CanBeNull] [InjectOptional] private WeatherController weatherController;


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private float GetWind([NotNull] in Transform objectTransform)
    {
        if (objectTransform == null) throw new ArgumentNullException(nameof(objectTransform));
        float x = objectTransform.position.x;
        float z = objectTransform.position.z;
        float time = Time.time;
        // Adding time to the x sample scrolls the noise field along x; the result lies roughly
        // between 0 and 1.
        return Mathf.PerlinNoise(x * positionscale + time * timescale, z * positionscale);
    }

    private void Start()
    {
        everySecondManager.Register(UpdateVisibleTransforms, gameObject, "WindSystem");
    }

    private void UpdateVisibleTransforms()
    {
        var remove = visibleTransforms.Where(t => t != null && t.transform != null && !t.transform.IsVisible())
            .ToList();

        visibleTransforms.RemoveAll(remove);

        foreach (Entity<WindInfo> entity in entities)
        {
            Transform windControllerTransform = entity.transform;

            // A client is added once per transform, storing the yaw it has at that moment as its
            // base rotation.
            if (windControllerTransform != null && windControllerTransform.IsVisible() &&
                !visibleTransforms.Any(t => t != null && t.transform == windControllerTransform))
                visibleTransforms.Add(new WindClient
                {
                    transform = windControllerTransform, rotationY = windControllerTransform.eulerAngles.y
                });
        }
    }

    private void Update()
    {
        // Rain strengthens the push: rain 0.5 gives factor 2.5; with no weather result the factor
        // is 1.
        float factor = 1f + 3f * (weatherController.Real()?.rain ?? 0);

        foreach (WindClient client in visibleTransforms)
            if (client != null && client.transform != null)
            {
                float wind = GetWind(client.transform);
                // Push grows with the square of the noise: dt 0.02, Strength 2.5 and wind 0.6 give
                // 0.018.
                float num = Time.deltaTime * Strength * wind * wind;

                // Each axis gets a random scale between 1 minus Randomness and 1, here 0.5 to 1.
                client.speed.x += factor * factorx * (1f - Randomness + Randomness * UnityEngine.Random.value) * num;
                client.speed.y += factor * factorz * (1f - Randomness + Randomness * UnityEngine.Random.value) * num;

                // The spring pulls the tilt back toward zero, then damping shrinks speed each
                // frame.
                client.speed = client.speed - Time.deltaTime * RevertStrength * client.current;
                client.speed *= 1f - Time.deltaTime * Dampening;

                client.current += client.speed * Time.deltaTime;

                // The stored yaw is kept while the X and Z tilt replace the rest of the local
                // rotation.
                if (client.transform != null)
                    client.transform.localRotation =
                        Quaternion.Euler(client.current.x, 0, client.current.y) *
                        Quaternion.Euler(0, client.rotationY, 0);
            }
    }
}
