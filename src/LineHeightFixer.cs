/*
 * On start, sets this element's preferred height and rect height to 1 divided by the canvas scale
 * factor, with a minimum of 1. The component then removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LineHeightFixer : MonoBehaviour
{
    [InjectOptional] private Canvas? canvas;

    private void Start()
    {
        if (canvas != null)
        {
            // A scale of 0.5 gives 2 units, which is one screen pixel; a scale of 2 gives 0.5,
            // which is raised to 1.
            var size = Mathf.Max(1, 1 / canvas.scaleFactor);
            var layout = GetComponent<LayoutElement>();
            if (layout != null)
            {
                layout.preferredHeight = size;
            }

            var transform = GetComponent<RectTransform>();
            if (transform != null)
            {
                transform.sizeDelta = new Vector2(transform.sizeDelta.x, size);
            }
        }

        Destroy(this);
    }
}
