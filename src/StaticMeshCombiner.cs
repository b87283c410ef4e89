/*
 * On Start, static-batches the meshes under this GameObject with StaticBatchingUtility.
 */
using UnityEngine;

public class StaticMeshCombiner : MonoBehaviour
{
	private void Start()
	{
		StaticBatchingUtility.Combine(base.gameObject);
	}
}
