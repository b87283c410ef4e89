/*
 * Loops a model through its frames on a timer in a dispatcher coroutine, and after one pass
 * destroys the object or calls OnDelete when DestroyAfterCycle is set.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class SimpleAutoAnimationCC : WorldObjectController<SimpleAutoAnimationInfo>
{
	[NotNull]
	[Inject]
	private VoxelModel voxelModel;

	[NotNull]
	[Inject]
	private ObjectDestroyer objectDestroyer;

	public Action OnDelete;
	public bool paused;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		voxelModel = injectionFastPath.VoxelModel(this);
		objectDestroyer = injectionFastPath.objectDestroyer;
	}

	public void Start()
	{
		WelmeraThreadDispatcher.Register(AnimationRoutine());
	}

	IEnumerator AnimationRoutine()
	{
		yield return null;
		do
		{
			for (int frame = 0; frame < type.Frames; frame++)
			{
				// Pausing only skips the frame update; the timing continues, so resuming picks up
				// at whatever frame comes next.
				if (!paused)
				{
					voxelModel.SetAnimationFrame(frame, objectType.modelInfo);
				}

				float waitUntil = Time.time + type.TimePerFrame;
				while (Time.time < waitUntil)
				{
					yield return null;
				}
			}
		} while (!type.DestroyAfterCycle);

		// A set OnDelete replaces the default destruction.
		if (OnDelete == null)
		{
			if (this != null)
			{
				objectDestroyer.Destroy(gameObject, true);
			}
		}
		else
		{
			OnDelete();
		}
	}
}
