/*
 * Defers loading the main scene until nextFrameManager calls Load, collecting garbage before each
 * step.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class LoadSceneHandler : MonoBehaviour
{
	[Inject]
	[NotNull]
	private ZenjectSceneLoader sceneLoader;

	[Inject]
	private void Init([NotNull] NextFrameManager nextFrameManager)
	{
		GC.Collect();
		nextFrameManager.Register(Load);
	}

	private void Load()
	{
		GC.Collect();
		// Shared bindings are buffered before the load so ExtraBindings can attach them to the new
		// scene's container.
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainScene, LoadSceneMode.Single, ExtraBindings);
	}

	private void ExtraBindings([NotNull] DiContainer c)
	{
		CodeReflectionBinder.AttachSharedBindings(c);
	}
}
