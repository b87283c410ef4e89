/*
 * Completes a newly built object. It starts every particle system in it and its children, then
 * calls OnFinalize on each IFinalizationCallbackReceiver found there. ConstructionJobCC.Build
 * calls it last.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Bind(Bind.From.New, Bind.As.Single)]
public class ObjectBuildFinalizer
{
	public void Process([NotNull] GameObject gameObject)
	{
		if (gameObject == null) 
			throw new ArgumentNullException(nameof(gameObject));

		var efx = gameObject.GetComponentsInChildren<ParticleSystem>();
		if (efx != null)
			foreach (var e in efx)
				e.Play();

		var receivers = gameObject.GetComponentsInChildren<IFinalizationCallbackReceiver>();
		if (receivers != null)
			foreach (var receiver in receivers)
				receiver.OnFinalize();
	}
}
