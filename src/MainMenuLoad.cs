/*
 * Starts the menu music if a MusicPlayer exists, then runs the menu loading sequence as a
 * coroutine: first the loading queue, then the diorama, and finally it tells the loading screen to
 * finish.
 */
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;
using Zenject;

public class MainMenuLoad : MonoBehaviour
{
	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[Inject]
	[NotNull]
	private DioramaGenerator dioramaGenerator;

	[Inject]
	[NotNull]
	private Localization localization;

	[Inject]
	[NotNull]
	private LoadingQueue loadingQueue;

	[Inject]
	private void Init()
	{
		Object.FindObjectOfType<MusicPlayer>()?.Activate();
		WelmeraThreadDispatcher.Register(Loader());
	}

	private IEnumerator Loader()
	{
		yield return null;
		IEnumerator taskExecute = loadingQueue.Execute();
		while (taskExecute.MoveNext())
		{
			yield return null;
		}
		// The loading screen is told about the object phase before the diorama is built.
		signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.InitialisingObjects")));
		IEnumerator taskExecuteDiorama = dioramaGenerator.Initialize();
		while (taskExecuteDiorama.MoveNext())
		{
			yield return null;
		}
		Object.FindObjectOfType<LoadingScreenController>().NN("?").Finish(true);
	}
}
