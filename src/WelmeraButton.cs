using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Button with its own colouring for states, hover and warning. Clicks are taken on pointer down,
/// not on release.
/// </summary>
public class WelmeraButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    /// <summary>
    ///     Ob das RawImage des Buttons eingefärbt wird.
    /// </summary>
    public bool colorRawImage = true;

    /// <summary>
    ///     Derzeitiger Status des Buttons
    /// </summary>
    public bool active = true;

    /// <summary>
    ///     Soll der Hintergrund hell sein
    /// </summary>
    public bool highlighted;

    /// <summary>
    ///     Ob der Knopf derzeit klickbar ist
    /// </summary>
    public bool enabled = true;

    /// <summary>
    ///     Soll als Warnung der Button gefärbt werden. Sollte bei active aus sein
    /// </summary>
    public bool warning;

    /// <summary>
    ///     Sind wir gerade am Hovern.
    /// </summary>
    private bool hovering;

    [NotNull] private CanvasGroup canvasGroup;


    /// <summary>
    ///     Component, von dem aus Icon des Buttons eingefärbt wird
    /// </summary>
    private Image image;

    /// <summary>
    ///     Component, von dem aus Hintergrund des Buttons beim Hovern eingefärbt wird
    /// </summary>
    private Image selecthighlightimage;

    private RawImage rawimage;

    /// <summary>
    ///     Hintergrundbild, dessen Farbe beim Hovern und Hervorheben angepasst wird.
    /// </summary>
    [CanBeNull] public Image BackgroundImage;

    /// <summary>
    ///     Optionales Bild, welches beim Highlight heller sein soll.
    /// </summary>
    [CanBeNull] public Image HighlightImage;

    [CanBeNull] public TextMeshProUGUI Text;

    public Color activeColor;

    /// <summary>
    ///     Soll das Label gehovert werden?
    /// </summary>
    public bool hasAction;

    /// <summary>
    ///     Eine Message, die als InputBroadcast gesendet wird, wenn der Button gedrückt wird.
    /// </summary>
    [CanBeNull] public string BroadcastMessageOnClick;

    /// <summary>
    ///     Ein Bezeichner, über den vom Code aus die Farben des Buttons geändert werden können.
    /// </summary>
    [CanBeNull] public string Identifier;

    [Inject] [NotNull] private SignalBus signalBus;
    [NotNull] public UnityEngine.Events.UnityEvent onClicked = new UnityEngine.Events.UnityEvent();

    public bool PlaySoundOnClick = true;
    private bool hasBackgroundImage;
    private bool hasHighlightImage;
    private bool hasText;
    /// <summary>
    /// Injection is done lazily on the first click, since buttons can be created outside a Zenject
    /// container.
    /// </summary>
    private bool injected;

    private void RequireInjection()
    {
        if (!this.injected)
        {
            this.injected = true;
            ExtInjection.Inject(this);
        }
    }

    private void Awake()
    {
        // The flags are read once here; assigning BackgroundImage, HighlightImage or Text later is
        // not picked up.
        this.hasBackgroundImage = this.BackgroundImage != null;
        this.hasHighlightImage = this.HighlightImage != null;
        this.hasText = this.Text != null;

        // A CanvasGroup is always present with alpha 1, even if the prefab had none.
        this.canvasGroup = this.gameObject.AddSingleComponent<CanvasGroup>();
        if (this.canvasGroup == null)
        {
            throw new NullReferenceException(nameof(this.canvasGroup));
        }

        this.canvasGroup.alpha = 1;


        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this.transform == null || this.transform.Equals(null))
        {
            throw new NullReferenceException("gameObject.transform");
        }

        var iconTransform = this.transform.Find("Icon");
        if (iconTransform != null)
        {
            this.image = iconTransform.GetComponent<Image>();
        }

        // Hover target, in order of preference: an Image on the button itself, then a child called
        // Highlight, then any child Image.
        var highlightTransform = this.transform.Find("Highlight");
        if (this.GetComponent<Image>() != null)
        {
            this.selecthighlightimage = this.GetComponent<Image>();
        }
        else if (highlightTransform != null)
        {
            this.selecthighlightimage = highlightTransform.GetComponent<Image>();
        }
        else if (this.GetComponentInChildren<Image>() != null)
        {
            this.selecthighlightimage = this.GetComponentInChildren<Image>();
        }


        this.rawimage = this.GetComponentInChildren<RawImage>();
        // Colours are applied at once, so the button does not show prefab colours for a frame.
        this.UpdateColor();
    }

    private void Start()
    {
        // This replaces any activeColor set in the inspector, so it has to be changed after Start
        // to have effect.
        this.activeColor = UIRepo.COLORSELECTED;

        this.SetButtonEnabled(this.enabled);
    }

    /// <summary>
    /// Priority: warning, then disabled, then hover and highlight (only without a background
    /// image), then active, then normal. forImage picks activeColor over the selected colour.
    /// </summary>
    private Color GetColor(bool forImage)
    {
        if (this.warning)
        {
            return UIRepo.COLORWARNING;
        }

        if (this.enabled == false)
        {
            return UIRepo.COLORIMPOSSIBLE;
        }

        if (!this.hasBackgroundImage)
        {
            // With a background image, hover and highlight show on the background and not here.
            // Text buttons show hover through underlining.
            if (this.hovering && this.hasText == false)
            {
                return UIRepo.COLORHOVERING;
            }

            if (this.highlighted)
            {
                return UIRepo.COLORHIGHLIGHTED;
            }
        }

        if (forImage && this.active)
        {
            return this.activeColor;
        }

        if (this.active)
        {
            return UIRepo.COLORSELECTED;
        }

        return UIRepo.COLORNORMAL;
    }

    private void UpdateColor()
    {
        if (this.rawimage != null)
        {
            if (this.colorRawImage)
            {
                this.rawimage.color = this.GetColor(true);
            }
        }

        if (this.image != null)
        {
            this.image.color = this.GetColor(true);
        }

        if (this.selecthighlightimage != null)
        {
            this.selecthighlightimage.color = this.GetColor(true);
        }

        // Looked up on every update, so text added at runtime is coloured as well.
        var textImage = this.GetComponentInChildren<TextMeshProUGUI>();
        if (textImage != null)
        {
            textImage.color = this.GetColor(false);
        }

        // hasBackgroundImage is fixed in Awake, so clearing BackgroundImage afterwards would throw
        // here.
        if (this.hasBackgroundImage)
        {
            if (this.hovering && this.hasAction)
            {
                this.BackgroundImage.color = new Color(0.5f, 0.5f, 0.5f);
            }
            else if (this.highlighted)
            {
                this.BackgroundImage.color = new Color(0.3f, 0.3f, 0.3f);
            }
            else if (this.BackgroundImage != null)
            {
                this.BackgroundImage.color = Color.black;
            }
        }

        if (this.hasHighlightImage)
        {
            this.HighlightImage.color = this.highlighted ? Color.white : Color.gray;
        }

        if (this.hasText)
        {
            this.Text.fontStyle = this.hovering ? FontStyles.Underline : FontStyles.Normal;
        }
    }

    /// <summary>
    ///     Höhe den Button Highlighted, d.h. heller machen
    /// </summary>
    public void SetButtonHighlighted(bool _highlighted)
    {
        this.highlighted = _highlighted;
        this.UpdateColor();
    }

    /// <summary>
    ///     Setzt den derzeitigen Status des Buttons, ggf. clickable.
    /// </summary>
    public void SetButtonEnabled(bool value)
    {
        this.enabled = value;
        this.UpdateColor();
    }

    /// <summary>
    ///     Setzt den derzeitigen Status des Buttons, ob er gedrückt ist oder nicht.
    /// </summary>
    public void SetActive(bool _active)
    {
        this.active = _active;
        this.UpdateColor();
    }


    /// <summary>
    ///     Sollte im Hintergrund anders als sonst sein.
    /// </summary>
    public void SetWarning(bool _warning)
    {
        this.warning = _warning;
        this.UpdateColor();
    }

    public void OnPointerEnter([NotNull] PointerEventData eventData)
    {
        // Hover only shows on enabled buttons that have an action; an exit always clears it.
        if (this.enabled && this.hasAction)
        {
            this.hovering = true;
        }

        this.UpdateColor();
    }

    public void OnPointerExit([NotNull] PointerEventData eventData)
    {
        this.hovering = false;
        this.UpdateColor();
    }

    /// <inheritdoc />
    public void OnPointerDown([NotNull] PointerEventData eventData)
    {
        // Disabled buttons neither play the sound nor fire events.
        if (this.enabled)
        {
            this.RequireInjection();
            if (this.PlaySoundOnClick)
            {
                this.signalBus.Fire(new Signal.SoundEvent("Click"));
            }

            // Listeners run before the broadcast is sent.
            this.onClicked.Invoke();
            if (string.IsNullOrEmpty(this.BroadcastMessageOnClick) == false)
            {
                this.signalBus.Fire(new Signal.InputBroadcast(this.BroadcastMessageOnClick));
            }
        }
    }

    /// <summary>
    /// Clears hover so that a panel opened again does not show a stale hover state.
    /// </summary>
    private void OnDisable()
    {
        this.hovering = false;
        this.UpdateColor();
    }
}
