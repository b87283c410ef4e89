/*
 * Starts every ObjectMeshCombiner in the scene and waits, one frame at a time, until all of them
 * are gone.
 */
using JetBrains.Annotations;
using System.Collections;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class ObjectMeshCombinerStarter
{
	[NotNull]
	public IEnumerator StartAndWaitForCompletion()
	{
		ObjectMeshCombiner[] combiners = Object.FindObjectsOfType<ObjectMeshCombiner>().NN("?");
		foreach (ObjectMeshCombiner item in combiners.Where((ObjectMeshCombiner c) => c != null))
		{
			item.BeginCombinationProcess();
		}
		// Unity's null check is true for destroyed objects, so this waits until every combiner has
		// been destroyed.
		while (combiners.Any((ObjectMeshCombiner c) => c != null))
		{
			yield return null;
		}
	}
}
