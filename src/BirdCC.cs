/*
 * Flies a bird at a fixed height, moving it forward along its facing every frame. A slower loop
 * picks a target among nearby tiles the spawner allows and turns the bird toward it. Once a second
 * the loop checks the target; within the recalculation threshold, or off the map, the bird gets a
 * new target and spends 100 frames easing its rotation toward it. A separate coroutine cycles the
 * model's animation frames. Map size, tile enumerator and voxel model come from InjectFrom.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class BirdCC : WorldObjectController<BirdInfo>
{
    public Vector3 target;
    public Vector3 delta;

    [NotNull]
    MapSizeInfo mapSize;

    [NotNull]
    TileEnumerator tileEnumerator;

    [NotNull]
    VoxelModel voxelModel;

    Transform thisTransform;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        this.mapSize = injectionFastPath.mapSize ?? throw new NullReferenceException(nameof(injectionFastPath.mapSize));
        this.tileEnumerator = injectionFastPath.tileEnumerator;
        this.voxelModel = injectionFastPath.VoxelModel(this);
    }

    void Start()
    {
        this.thisTransform = this.transform;
        if (this.thisTransform == null)
        {
            throw new NullReferenceException(nameof(this.thisTransform));
        }

        // Sets y to the type's Height and keeps x and z: at y 1 with Height 3, it adds 2.
        this.thisTransform.position += (0f + this.type.Height - this.thisTransform.position.y) * Vector3.up;

        this.GenerateNewTarget();
        // Target checks run through WelmeraThreadDispatcher, while the animation runs as a
        // coroutine on this component.
        WelmeraThreadDispatcher.Register(this.TargetGeneration());

        this.StartAnimation();
    }

    IEnumerator TargetGeneration()
    {
        yield return null;

        while (this != null)
        {
            this.delta = this.target - this.transform.position;
            // Compares squared distances: with a threshold of 20, a new target is chosen when the
            // squared distance is under 400, that is, within 20 units.
            if (this.delta.sqrMagnitude < (this.type.RecalculationThreshold * this.type.RecalculationThreshold) || this.GetTile() == null)
            {
                this.GenerateNewTarget();
                this.delta = this.target - this.transform.position;
                // Update keeps moving the bird during these frames; each Lerp moves the rotation a
                // deltaTime fraction of the way toward the target direction.
                for (var i = 0; i < 100; i++)
                {
                    if (this == null)
                    {
                        yield break; // gets destroyed
                    }

                    this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(this.delta, Vector3.up), Time.deltaTime);
                    yield return null;
                }
            }

            var nexttime = Time.time + 1f;
            while (Time.time < nexttime) // checking should not be done every frame
            {
                yield return null;
            }
        }
    }

    void StartAnimation()
    {
        if (this == null || this.transform == null) // gets destroyed
        {
            return;
        }

        _ = this.StartCoroutine(this.Animation());
    }

    IEnumerator Animation()
    {
        var birdGameObject = this.gameObject;
        if (birdGameObject == null)
        {
            throw new NullReferenceException("gameObject");
        }

        var modelInfo = this.objectType.modelInfo;
        if (modelInfo == null)
        {
            throw new NullReferenceException(nameof(modelInfo));
        }

        var meshRenderer = birdGameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            throw new NullReferenceException(nameof(meshRenderer));
        }

        // Each animation frame lasts a quarter of 1/AnimationSpeed seconds, so a speed of 2 gives
        // 0.125 s per frame.
        var waitForSeconds = (1f / modelInfo.AnimationSpeed) / 4f;

        while (this != null)
        {
            for (var i = 0; i < modelInfo.AnimationFrames; i++)
            {
                // Plays frames 0 to AnimationFrames-1, then repeats for as long as the bird
                // exists.
                this.voxelModel.SetAnimationFrame(i, modelInfo);
                var waitUntil = Time.time + waitForSeconds;
                while (Time.time < waitUntil)
                {
                    yield return null;
                }
            }
        }
    }

    void Update()
    {
        if (this != null && this.thisTransform != null && this.type != null) // the last one can be null after deserialization override
        {
            this.thisTransform.position += (this.thisTransform.rotation * Vector3.forward * this.type.Speed * Time.deltaTime);
        }
    }

    void GenerateNewTarget()
    {
        if (this == null) // gets destroyed
        {
            return;
        }

        // The predicate asks the spawner info whether the bird could spawn on the tile's type; a
        // missing spawner info throws inside the search.
        var tile = this.tileEnumerator.RandomTileAroundWhere(this.gameObject, t =>
        {
            var spawnerInfo = this.objectType.spawnerInfo;
            if (spawnerInfo == null)
            {
                throw new ArgumentNullException(nameof(spawnerInfo));
            }

            if (t == null)
            {
                throw new NullReferenceException(nameof(t));
            }

            return spawnerInfo.CanSpawnOn(t.type);
        }, this.type.NextTargetMaxDistance);

        if (tile != null)
        {
            this.target = (Vector3)tile + (Vector3.up * this.type.Height);
        }
        else
        {
            // Fallback: a random point anywhere on the map, with mapSize cast to int as the side
            // length, at the flight height.
            this.target = new Vector3(UnityEngine.Random.value * (int)this.mapSize, this.type.Height, UnityEngine.Random.value * (int)this.mapSize);
        }
    }
}
