/*
 * Reveals fog of war around a finished object out to its VisionRange. Check runs on Start and
 * after deserialization, and it reveals only when no ConstructionJobCC is attached. OnFinalize
 * also serves as the finalization callback.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class VisionExtenderCC : WorldObjectController<VisionExtenderInfo>, IFinalizationCallbackReceiver {
    [CanBeNull]
    private FogOfWarController fogOfWarController;
    
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        fogOfWarController = injectionFastPath.fogOfWarController;
    }

    private void Start() {
        Check();
    }

    private void Check()
    {
      if (this == null)
        throw new NullReferenceException("this");
      if (gameObject == null)
        throw new NullReferenceException("gameObject");
      if (gameObject.GetComponent<ConstructionJobCC>() == null)
        OnFinalize();
    }

    public override void OnDelayedDeserialize() {
      base.OnDelayedDeserialize();
      Check();
    }

    public void OnFinalize() {
      if (this == null)
        throw new NullReferenceException("this");
      if (gameObject == null)
        throw new NullReferenceException("gameObject");
      // If injection left the fog controller unset, a late ExtInjection is tried; if it is still
      // null, nothing is revealed.
      if (fogOfWarController == null)
        ExtInjection.Inject(this);
      if (fogOfWarController == null)
        return;
      fogOfWarController.Reveal(gameObject, type.VisionRange);
    }
}
