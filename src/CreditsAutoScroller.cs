/*
 * Moves the attached RectTransform upward or downward at a steady rate. Each frame, Update adds
 * speed times frame time to y and writes (x, y) as the local position. Start, and a callback
 * registered with the NextFrameManager at injection, put y back at startY.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CreditsAutoScroller : MonoBehaviour
{
    public float startY;
    public float speed;
    public float x;
    public float y;
    [NotNull]
    private RectTransform rectTransform;

    [Inject]
    private void Init([NotNull] NextFrameManager nextFrameManager)
    {
        nextFrameManager.Register(
            () => this.y = this.startY
        );
    }

    public void Start()
    {
        var temp = GetComponent<RectTransform>();
        if (temp == null)
        {
            throw new ArgumentNullException(nameof(temp));
        }
        this.rectTransform = temp;
        this.y = this.startY;
    }

    private void Update()
    {
        this.y += this.speed * Time.deltaTime;
        this.rectTransform.localPosition = new Vector2(this.x, this.y);
    }
}
