/*
 * Loader with priority 0 that clears MetaRepository; IsLoaded always returns false, so it runs on
 * every loading pass.
 */
using System.Collections;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (byte) 9, false)]
public class LClearWorld : ILoader
{
	public int Priority()
	{
		return 0;
	}

	public IEnumerator Execute()
	{
		MetaRepository.Clear();
		yield break;
	}

	public string PhaseName()
	{
		return "LoadingPhase.Clearing";
	}

	public bool IsLoaded()
	{
		return false;
	}
}
