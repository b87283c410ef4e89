using System.Collections;
using JetBrains.Annotations;
using UnityEngine.Events;

/// We need this because the global cycle in animation doesnt work when the animation is paused
public class ClockSignal : UnityEvent<long>
{
	public ClockSignal()
	{
		// The listener stores the latest cycle number so that the wait coroutines can poll it.
		AddListener(SetCounter);
	}

	private long count;

	void SetCounter(long _count)
	{
		count = _count;
	}

	/// Waits until the next superglob animation cycle is complete.
	[NotNull]
	public IEnumerator WaitForFrameFramewise()
	{
		long waituntil = count + 1;
		while (count < waituntil)
		{
			yield return null;
		}
	}

	[NotNull]
	public IEnumerator WaitForSyncFramewise(int steps)
	{
		long waituntil = count + steps;
		// This rounds the target down to a multiple of steps. For example, count 5 with steps 4
		// gives 9 - 1 = 8. steps must not be 0.
		waituntil -= waituntil % steps;
		while (count < waituntil)
		{
			yield return null;
		}
	}
}
