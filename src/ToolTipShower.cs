/*
 * Opens a tooltip popup while the pointer is over its UI element and closes it on pointer exit,
 * disable or destroy. Content comes from the Init callback or, failing that, from
 * LocalizationLookupKey. CreatePopup resolves the content, instantiates the prefab, fills the text
 * through SetupText and ProcessText, sizes and places the popup through SetupPositionAndSize, then
 * activates it. Each of these steps reads the popup or the columns set by the step before, so
 * their order matters. When tooltips are turned off in the settings, holding Shift still shows
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public sealed class ToolTipShower : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Inject, NotNull] private Canvas canvas;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private IconParser iconParser;
    [Inject, NotNull] private InputUtil inputUtil;
    [Inject, NotNull] private KeyWordProcessor keyWordProcessor;
    [Inject, NotNull] private PlayerSettings playerSettings;
    [Inject, NotNull] private SpriteSheetUpdater spriteSheetUpdater;
    /// <summary>
    /// Compared only with "Help" when the popup is shown.
    /// </summary>
    [CanBeNull] private string label;
    [CanBeNull] private Func<ToolTipInfo> infogen;
    public string LocalizationLookupKey;
    /// <summary>
    /// Static, so it is shared by every instance; it is set once any "Help" popup is shown and is
    /// not reset here.
    /// </summary>
    public static bool helpTooltipUsed;
    private const int popupmargin = 15;
    /// <summary>
    /// default(Vector3) means the popup follows the mouse; any other value pins the popup there and
    /// applies pivot and anchor.
    /// </summary>
    private Vector3 position;
    private Vector2 pivot;
    private Vector2 anchor;
    private float paddingX = 40f;
    private GameObject popup;
    /// <summary>
    /// In a second column, occurrences of longline are replaced with shortline.
    /// </summary>
    [NotNull] private const string longline = "_________________________________________________________________________";
    [NotNull] private const string shortline = "____________________________________________";

    /// <summary>
    /// Every argument is optional. A later call replaces the generator but does not refresh a popup
    /// that is already open.
    /// </summary>
    public void Init([CanBeNull] Func<ToolTipInfo> _info, [CanBeNull] string _label = null, Vector3 _position = default(Vector3), Vector2 _pivot = default(Vector2), Vector2 _anchor = default(Vector2))
    {
        this.label = _label;
        this.infogen = _info;
        this.position = _position;
        this.pivot = _pivot;
        this.anchor = _anchor;
    }

    public void OnPointerExit([NotNull] PointerEventData eventData) => this.ClosePopup();

    private void OnDisable() => this.ClosePopup();

    private void OnDestroy() => this.ClosePopup();

    public void OnPointerEnter([NotNull] PointerEventData eventData)
    {
        // Unity's object test also treats a destroyed popup as missing, and it keeps repeated
        // pointer enters from stacking popups.
        if (!popup)
        {
            CreatePopup();
        }
    }

    [CanBeNull] private ToolTipInfo GenerateTooltipInfo()
    {
        // The callback takes priority over the key; with neither set, the result is null and no
        // popup opens.
        if (infogen != null)
        {
            return infogen();
        }

        if (LocalizationLookupKey != null)
        {
            return new ToolTipInfo(LocalizationLookupKey);
        }

        return null;
    }

    public void CreatePopup()
    {
        ToolTipInfo info = GenerateTooltipInfo();
        if (info == null) return;
        if (!playerSettings.Tooltips && !this.inputUtil.shift()) return;
        // Key-based info has its texts filled here, just before layout.
        if (info.localizationBaseKey != null)
        {
            info.tooltipTextMain = this.localization.Get(info.localizationBaseKey);
            info.tooltipTextAdditional = new List<string> {this.localization.Get(info.localizationBaseKey + ".Desc")};
        }
        GameObject pop = Resources.Load("ui/TooltipPopup") as GameObject;
        this.popup = Instantiate(pop);
        var (firstcol, secondcol) = SetupText(info);
        Vector2 popupposition = SetupPositionAndSize(firstcol, secondcol);
        ActivateAndFinalizePopup(popupposition);
    }

    private void ActivateAndFinalizePopup(Vector2 popupposition)
    {
        if(popup == null) throw new NullReferenceException(nameof(popup));
        popup.SetActive(true);
        RectTransform component = popup.GetComponent<RectTransform>();
        component.anchoredPosition3D = new Vector3(popupposition.x, popupposition.y, 0f);
        // Pivot and anchor apply only when a fixed position was given in Init.
        if (this.position != default(Vector3))
        {
            component.pivot = this.pivot;
            component.anchorMax = this.anchor;
            component.anchorMin = this.anchor;
        }
        if (label == "Help")
        {
            helpTooltipUsed = true;
        }
    }

    private Vector2 SetupPositionAndSize([NotNull] TextMeshProUGUI Col1, [NotNull] TextMeshProUGUI Col2)
    {
        var sz = canvas.GetComponent<RectTransform>().NN("?").rect;
        float width = sz.width;
        float height = sz.height;
        
        if (popup == null) throw new NullReferenceException(nameof(popup));
        RectTransform component2 = popup.GetComponent<RectTransform>().NN("?");
        
        // The first height uses only column one. After the layout rebuild it is recomputed from
        // both columns. The width is 650 with a second column and 450 without, plus the 15 margin.
        float num = Col1.preferredHeight + 15f;
        float width2 = (Col2.IsActive() ? 650 : 450) + popupmargin;
        component2.sizeDelta = new Vector2(width2, num);
        
        popup.transform.NN("?").SetParent(this.canvas.transform, false);
        
        // The mouse position is divided by the scale factor to get canvas units, then raised by
        // 75. The popup goes right of the cursor in the canvas's left half and left of it
        // otherwise; for example, a width of 465 shifts it by 232.5 + 40 = 272.5.
        var popupposition = new Vector2(Input.mousePosition.x / canvas.scaleFactor, Input.mousePosition.y / canvas.scaleFactor + 75f);
        LayoutRebuilder.ForceRebuildLayoutImmediate(popup.GetComponent<RectTransform>());
        num = Mathf.Max(Col1.preferredHeight, Col2.preferredHeight) + 15f;
        if (popupposition.x < width / 2f)
        {
            popupposition.x += width2 / 2f + paddingX;
        }
        else
        {
            popupposition.x -= width2 / 2f + paddingX;
        }

        float num2 = num;
        // Keeps the popup's vertical centre between 60 + h/2 and canvasHeight − 40 − h/2; for
        // example, with a canvas height of 1080 and h = 300, y stays within 210..890. If the
        // bounds cross, limit applies max last, so max wins.
        float num3 = height - 40f - num2 / 2f;
        float num4 = 60f + num2 / 2f;
        limit(ref popupposition.y, num4, num3);
        if (this.position != default ( Vector3))
        {
            popup.NN("?").transform.NN("?").position = this.position;
            return this.position;
        }
        // Scaled back to screen units for the transform. The unscaled value is returned for use as
        // anchoredPosition.
        popup.NN("?").transform.NN("?").position = popupposition * canvas.scaleFactor;
        return popupposition;
    }

    private void limit(ref float x, float min, float max)
    {
        if (x < min)
        {
            x = min;
        }

        if (x > max)
        {
            x = max;
        }
    }

    private (TextMeshProUGUI, TextMeshProUGUI) SetupText([NotNull] ToolTipInfo info)
    {
        var text = ProcessText(info, out string[] tooltips);
        if(popup == null) throw new NullReferenceException(nameof(popup));
        TextMeshProUGUI firstcol = popup.transform.Find("Column1").NN("Column1go").GetComponent<TextMeshProUGUI>().NN("Column1");
        TextMeshProUGUI secondcol = popup.transform.Find("Column2").NN("Column2go").GetComponent<TextMeshProUGUI>().NN("Column2");
        // More than 25 lines are split into two columns, with the first taking floor(n/2) lines;
        // for example, 31 lines become 15 and 16. The lines include the spacer lines.
        if (tooltips.Length > 25)
        {
            int split = Mathf.FloorToInt(tooltips.Length / 2f);
            firstcol.text = tooltips.Take(split).Cat("\n");
            firstcol.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
            secondcol.enabled = true;
            secondcol.gameObject.SetActive(true);
            secondcol.text = tooltips.Skip(split).Cat("\n");
            secondcol.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
            secondcol.text = secondcol.text.Replace(longline, shortline);
        }
        else
        {
            firstcol.text = text;
            firstcol.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
            // A single column is fixed at 450 wide to match the popup width set later.
            firstcol.GetComponent<LayoutElement>().NN("le").preferredWidth = 450f;
            secondcol.gameObject.SetActive(false);
        }

        return (firstcol, secondcol);
    }

    [NotNull] private string ProcessText([NotNull] ToolTipInfo info, out string[] lines) 
    {
        // Keywords found in the title and in every fragment are collected and then listed after a
        // grey separator. The 25%-size newlines add small gaps between blocks.
        string mainText = this.keyWordProcessor.Process(info.tooltipTextMain ?? "?", out List<string> keywords, "<color=#FFE88E>", "</color>");
        string tooltipText = "<size=25%>\n</size>" + "<b>" + this.iconParser.Parse(mainText) + "</b>\n";
        foreach (string frag in info.tooltipTextAdditional)
        {
            string fragText = this.keyWordProcessor.Process(frag, out List<string> keywords2, "<color=#FFE88E>", "</color>");
            keywords.AddRange(keywords2);
            tooltipText = tooltipText + this.iconParser.Parse(fragText) + "\n" + "<size=25%>\n</size>";
        }

        if (keywords.Any())
        {
            tooltipText += "<color=#666666><size=50%>_________________________________________________________________________\n</size></color>";
        }

        foreach (string text in keywords)
        {
            tooltipText = tooltipText + "<color=#cccccc>" + this.iconParser.Parse(text) + "</color>\n" + "<size=25%>\n</size>";
        }

        // Splitting on '\n' also splits the spacer tags, so the line count that SetupText uses
        // includes those spacer lines.
        lines = tooltipText.Split(new []{'\n'}).ToArray();
        return tooltipText;
    }

    public void ClosePopup()
    {
        // The popup is closed through its WelmeraPopup when present. The reference is cleared
        // either way, so the next pointer enter creates a new popup.
        if (popup != null && popup.GetComponent<WelmeraPopup>() != null)
        {
            popup.GetComponentNotNull<WelmeraPopup>().Close();
        }

        popup = null;
    }
}
