/*
 * Contract with a single OnFinalize hook for objects that need finalizing.
 */
using UnityEngine;

public interface IFinalizationCallbackReceiver
{
    void OnFinalize();
}
