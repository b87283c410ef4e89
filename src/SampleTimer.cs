/*
 * Records a name, Environment.TickCount in milliseconds and Unity's frame count at construction;
 * Dispose has an empty body.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class SampleTimer : IDisposable
{
	public SampleTimer([CanBeNull] string _sampleName)
	{
		this.sampleName = _sampleName;
		this.startTime = (long)Environment.TickCount;
		this.startFrame = (long)Time.frameCount;
	}

	public void Dispose()
	{
	}

	private readonly long startTime;

	private readonly long startFrame;

	[CanBeNull]
	private readonly string sampleName;
}
