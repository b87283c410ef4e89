/*
 * Shows floating text that rises from a world position and fades out. Init sets the color, the
 * text and a random sideways offset. Update advances height and transparency, and OnGUI projects
 * the point to the screen each frame.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public class DamagePopup : MonoBehaviour
{
    [InjectOptional] [CanBeNull] private UIRepo uiRepo;

    public float fadetime = 3;

    public float height = 1.5f;

    public string text;

    public float velocity = 0.2f;
    public float dx;
    public Color color;

    public void Init(Color _color, [NotNull] string _damage)
    {
        // Random horizontal pixel offset from NextGaussian(0, 20), applied in OnGUI.
        this.dx = (float) new Random().NextGaussian(0, 20);
        this.color = _color;
        this.text = _damage ?? throw new ArgumentNullException(nameof(_damage));
        //Entferne Softformat-Minus, das vom Rechner als Trennung fehlinterpretiert wird.
        this.text = this.text.Replace("\u00AD", "");
    }

    private void Update()
    {
        this.height += Time.deltaTime * this.velocity;
        // Alpha drops by 1/fadetime per second. Starting at alpha 1 with fadetime 3, it reaches 0
        // after about 3 s, by which time height has grown by 0.6.
        this.color.a -= Time.deltaTime / this.fadetime;
        if (this.color.a <= 0)
        {
            Destroy(this);
        }
    }

    private void OnGUI()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this.transform == null)
        {
            throw new NullReferenceException(nameof(this.transform));
        }

        // Nothing is drawn until a main camera and the optional UIRepo are both available.
        if (Camera.main != null && this.uiRepo != null)
        {
            var position = Camera.main.WorldToScreenPoint(this.transform.position + Vector3.up * this.height);
            var width = Screen.width / 16f;
            var style = new GUIStyle(this.uiRepo.StyleDamagePopup) {fontSize = 30};
            if (style.normal != null)
            {
                style.normal.textColor = this.color;
            }

            // GUI y counts from the top, so the projected y is flipped. At 1920 px screen width
            // the box is 120 by 40, centered on the point and shifted by dx.
            GUI.Label(new Rect(position.x - width / 2 + this.dx, Screen.height - position.y - width / 6,
                width, width / 3), this.text, style);
        }
    }
}
