/*
 * Once per second, through the EverySecondManager callback registered at injection, shows how many
 * frames were rendered since the previous callback, multiplied by Time.timeScale.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class FPSDisplay : MonoBehaviour
{
    [Inject, NotNull] private EverySecondManager everySecond;

    private int lastSecondFrame = 0;
    [NotNull] private TextMeshProUGUI text;

    [Inject]
    private void Init()
    {
        this.text = this.GetComponentNotNull<TextMeshProUGUI>();
        if (this == null)
        {
            throw new System.NullReferenceException("this");
        }
        this.everySecond.Register(UpdateText, this.gameObject, "UpdateText");
    }

    private void UpdateText()
    {
        int thisSecondFrame = Time.renderedFrameCount;
        // For example, 120 frames at timeScale 2 shows "FPS: 240", and paused at timeScale 0 it
        // shows 0. The first reading counts every frame since startup, because lastSecondFrame
        // starts at 0.
        this.text.text = "FPS: " + ((thisSecondFrame - lastSecondFrame) * Time.timeScale).ToString();
        lastSecondFrame = thisSecondFrame;
    }
}
