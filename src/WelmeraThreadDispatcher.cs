/*
 * Advances registered enumerators one step per Update of the bound instance, on the main thread.
 * Registration is static, so any code can add work without a reference to the instance. Yielded
 * values are ignored, so every yield simply waits one Update. Finished enumerators are removed
 * after each pass. Clear drops all pending work without running it further.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

using JetBrains.Annotations;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 63, false)]
public class WelmeraThreadDispatcher : MonoBehaviour
{
    [InjectOptional] private LoadingScreenController loadingScreenController;

    [NotNull] private readonly List<IEnumerator> toDelete = new List<IEnumerator>();

    [NotNull] private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

    public static void Register([CanBeNull] IEnumerator coroutine)
    {
        if (coroutine == null)
        {
            Debug.LogException(new Exception("Null coroutine added."));
            return;
        }

        coroutines.Add(coroutine);
    }

    private void Update()
    {
        toDelete.Clear();
        // The count is re-read on every iteration, so enumerators registered during this pass are
        // advanced in the same Update.
        for (int i = 0; i < coroutines.Count(); i++)
        {
            var c = coroutines[i];
            if (c != null)
                try
                {
                    // An enumerator that throws is not queued for removal in this pass.
                    if (!c.MoveNext()) toDelete.Add(c);
                }

                catch(Exception e)
                {
                    Debug.LogException(new Exception("Error in coroutine:", e));

                    if (loadingScreenController != null) loadingScreenController.Message($"Error in coroutine: {e}");
                }
        }

        // ReSharper disable once AssignNullToNotNullAttribute
        coroutines.RemoveAll(toDelete);
    }
    

    public static void Clear()
    {
        coroutines.Clear();
    }
}
