/*
 * Counts fade-in progress each frame and, on reaching 1, applies the first set-0 prefab of the
 * object's model and removes itself.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class FadeInController : MonoBehaviour
{
    public float fadeinProgress;
    public float fadeinPerSecond = 0.1f;

    [Inject, NotNull] private VoxelModel voxelModel;

    void Start()
    {
        Debug.Log("fade in gameObject.name = " + gameObject.name);
    }

    void Update()
    {
        // At the default 0.1 per second the fade takes 10 seconds.
        fadeinProgress += fadeinPerSecond * Time.deltaTime;
        if (fadeinProgress >= 1)
        {
            if (gameObject.HasMeta())
            {
                ModelInfo model = gameObject.Meta().type.modelInfo;
                VoxTemplate prefab0 = model.GetPrefabs(0)[0].NN("?");
                voxelModel.Apply(prefab0, model.MaterialID);
            }

            Destroy(this);
        }
    }
}
