/*
 * Makes a UI object take its preferred size once and then keep it fixed. Setup adds a
 * ContentSizeFitter if none exists, plus this component. Start then registers Remove with
 * NextFrameManager2, and Remove strips the fitter while keeping the size it produced.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FitterRemover : MonoBehaviour
{
    [Inject] [NotNull] private NextFrameManager2 nextFrameManager2;

    private void Start()
    {
        // Added at runtime through Setup, so injection is requested explicitly here.
        ExtInjection.Inject(this);
        this.nextFrameManager2.Register(this.Remove);
    }

    private void Remove()
    {
        // The object may already be destroyed by the time the registered callback runs.
        if (this == null || this.transform == null || this.gameObject == null)
        {
            return;
        }

        var rectTransform = this.gameObject.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }

        // The size is captured before the fitter is removed and written back afterwards, so the
        // element keeps the dimensions the fitter computed. The helper then removes itself.
        var v = rectTransform.sizeDelta;
        this.gameObject.SafeRemoveComponent<ContentSizeFitter>();
        rectTransform.sizeDelta = v;
        Destroy(this);
    }

    public static void Setup([NotNull] GameObject gameObject)
    {
        if (gameObject == null)
        {
            throw new ArgumentNullException(nameof(gameObject));
        }

        //Es können automatisch gewisse UI-Elemente hier angehängt werden, z.B. ContentSizeFitter
        if (gameObject.GetComponent<ContentSizeFitter>() == null)
        {
            var csf = gameObject.AddComponent<ContentSizeFitter>();
            if (csf == null)
            {
                throw new ArgumentNullException(nameof(csf));
            }

            // Both axes fit the preferred size of the content.
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        //Der Fitter wird entfernt.
        gameObject.AddComponentNotNull<FitterRemover>();
    }
}
