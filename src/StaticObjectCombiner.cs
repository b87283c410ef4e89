/*
 * Checks each frame until the scene's WorldController reports IsFinished, then static-batches this
 * GameObject's children and removes itself. If no WorldController exists, it removes itself at
 * once.
 */
using UnityEngine;

public class StaticObjectCombiner : MonoBehaviour
{
    private WorldController worldController;

    void Start()
    {
        worldController = FindObjectOfType<WorldController>();
    }

    void Update()
    {
        if (worldController == null)
        {
            Destroy(this);
        }
        if(worldController != null && worldController.IsFinished)
        {
            StaticBatchingUtility.Combine(this.gameObject);
            Destroy(this);
        }
    }
}
