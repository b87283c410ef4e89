/*
 * Holds UI prefabs and colours configured in the inspector, and builds UI elements from them.
 * Every factory method instantiates one prefab under the given parent and returns it, sometimes
 * after setting text, icons, sizes or actions on it. After injection, TransferToStatic copies the
 * configured colours into static fields, so code without a reference to this asset uses the same
 * palette. When colour-blind mode is on, it substitutes alternative colours. Text elements built
 * by Label and ButtonLabelIcon get the sprite asset from the injected sprite sheet updater, so
 * inline sprites can render in their text.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;

[CreateAssetMenu(menuName = "Collections/UIRepo")]
[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "ui/Repo/UIRepo", scene: 7)]
public class UIRepo : ScriptableObject
{
    [Inject] [NotNull] private SpriteSheetUpdater spriteSheetUpdater;
    /// <summary>
    /// This dependency is optional; without player settings, colour-blind mode is treated as off.
    /// </summary>
    [InjectOptional] private PlayerSettings playerSettings;

    public Color ColorSelected = new Color(1f, 0.91f, 0.56f);
    public Color ColorWarning = new Color(1f, 0.8f, 0.2f);
    public Color ColorInvalid = new Color(1f, 0.27f, 0.37f);
    public Color ColorNormal = new Color(0.35f, 0.35f, 0.35f);
    public Color ColorActiveText = new Color(0.9f, 0.9f, 0.9f);
    public Color colorHover = Color.green;
    public Color colorHighlighted = Color.green;
    public Color colorImpossible = new Color(0.20f,0.2f,0.2f);


    public GUIStyle StyleDamagePopup;

    public Texture HealthbarBG, HealthbarFG, HealthbarWarn, HealthbarCrit;


    [NotNull] public GameObject _HorizontalPanel;
    [NotNull] public GameObject _HorizontalLine;
    [NotNull] public GameObject _Label;
    [NotNull] public GameObject _Title;
    [NotNull] public GameObject _IconButton;
    [NotNull] public GameObject _IconGridContainer;
    [NotNull] public GameObject _ScrollableIconGridContainer;
    [NotNull] public GameObject _ScrollableVerticalContainer;
    [NotNull] public GameObject _LabelButtonWithIcon;
    [NotNull] public GameObject _LabelButtonWithTwoIcons;
    [NotNull] public GameObject _IconLabel;
    [NotNull] public GameObject _InputField;
    [NotNull] public GameObject _BigButtonWithIcon;
    [NotNull] public GameObject _MiniIconButton;


    /// <summary>
    /// These are the defaults used until TransferToStatic runs. Afterwards they hold the inspector
    /// values, or the colour-blind overrides.
    /// </summary>
    public static Color COLORSELECTED = Color.white;
    public static Color COLORWARNING = new Color(1f, 0.8f, 0.2f);
    public static Color COLORNORMAL = new Color(0.35f, 0.35f, 0.35f);
    public static Color COLORACTIVETEXT = new Color(0.9f, 0.9f, 0.9f);
    public static Color COLORHOVERING = new Color(0.5f, 0.9f, 0.44f);
    public static Color COLORHIGHLIGHTED = COLORSELECTED;
    public static Color COLORIMPOSSIBLE = new Color(0.2f, 0.2f, 0.2f);

    public static Color TRANSPARENT = new Color(0, 0, 0, 0);

    /// <summary>
    /// This runs as an inject method, so the static colours change only once this asset has been
    /// injected.
    /// </summary>
    [Inject]
    private void TransferToStatic()
    {
        COLORSELECTED = ColorSelected;
        COLORWARNING = ColorWarning;
        COLORNORMAL = ColorNormal;
        COLORACTIVETEXT = ColorActiveText;
        COLORHIGHLIGHTED = colorHighlighted;
        COLORIMPOSSIBLE = colorImpossible;
        COLORHOVERING = colorHover;
        // The colour-blind branch overrides hover, warning, highlight and selection colours.
        // Normal, active text and impossible keep their configured values.
        if (playerSettings != null && playerSettings.ColorBlindMode)
        {
            COLORHOVERING = Color.white;
            COLORWARNING = new Color(0.9f,0.62f,0f);
            COLORHOVERING = new Color(0.94f,0.89f,0.26f);
            COLORHIGHLIGHTED = new Color(0.9f,0.97f,1f);
            COLORSELECTED = new Color(0.43f,0.72f,0.85f);
        }
    }


    // Declares a HorizontalLine UI element in the Canvas
    [NotNull]
    public GameObject HR([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        return Instantiate(_HorizontalLine, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ScrollableVerticalContainer([NotNull] GameObject parent,
        [NotNull] out GridLayoutGroup gridLayoutGroup, int height = 200)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        var gameObject = Instantiate(_ScrollableVerticalContainer, parent.transform).NN("?");
        // The height goes to the LayoutElement's preferred height, so the parent layout decides
        // the final size. The default is 200.
        gameObject.GetComponent<LayoutElement>().NN("LayoutElement").preferredHeight = height;
        gridLayoutGroup = gameObject.GetComponentInChildren<GridLayoutGroup>().NN("?");
        return gameObject;
    }

    [NotNull]
    public GameObject ScrollableIconGridContainer([NotNull] GameObject parent, out GridLayoutGroup gridLayoutGroup,
        int height = 200)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        var gameObject = Instantiate(_ScrollableIconGridContainer, parent.transform).NN("?");
        gameObject.GetComponent<LayoutElement>().NN("LayoutElement").preferredHeight = height;
        // The grid sits in a child of the scroll view, so it is looked up in the children and
        // returned through the out parameter.
        gridLayoutGroup = gameObject.GetComponentInChildren<GridLayoutGroup>();
        if (gridLayoutGroup == null) throw new NullReferenceException(nameof(gridLayoutGroup));
        // The column count is fixed at 6 whatever the prefab's own constraint says.
        gridLayoutGroup.constraintCount = 6;
        return gameObject;
    }

    [NotNull]
    public GameObject IconGridContainer([NotNull] GameObject parent, int rows = 1, int cols = 6)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        // The height is 50 per row, so rows = 2 gives 100. The column constraint comes from cols.
        var gameObject = Instantiate(_IconGridContainer, parent.transform).NN("?").UIOverrideHeight(50 * rows).NN("?");
        gameObject.GetComponentNotNull<GridLayoutGroup>().constraintCount = cols;
        return gameObject;
    }

    // Declares a horizontal panel UI element in the Canvas
    [NotNull]
    public GameObject HorizontalPanel([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        return Instantiate(_HorizontalPanel, parent.transform).NN("?");
    }

    // Declares a Label (Text) UI element in the Canvas

    [NotNull]
    public GameObject Label([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        // The sprite asset is applied so that sprite tags in the label text can render.
        return ApplySprites(Instantiate(_Label, parent.transform).NN("?"));
    }

    [NotNull]
    public GameObject DescriptionLine([NotNull] GameObject parent, [NotNull] string text)
    {
        // This uses the instance ColorNormal, not the static COLORNORMAL, so colour-blind
        // overrides do not affect it.
        return Label(parent).UIText(text).UIColorText(ColorNormal).UITextWidth(300f);
    }

    // Declares a Title UI element in the Canvas

    [NotNull]
    public GameObject Title([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        // The title is instantiated before the line, so the line follows it as a sibling under the
        // same parent.
        var gameObject = Instantiate(_Title, parent.transform).NN("?");
        HR(parent);
        return gameObject;
    }

    // Declares an InputField UI element in the Canvas

    [NotNull]
    public GameObject InputField([NotNull] GameObject parent, [CanBeNull] string placeholder)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        var go = Instantiate(_InputField, parent.transform).NN("?");
        if (go == null) throw new NullReferenceException(nameof(go));
        // The placeholder is found by its path inside the prefab. An exception is thrown if the
        // prefab has no Text Area/Placeholder child.
        var phprefab = go.transform.Real()?.Find("Text Area/Placeholder");
        if (phprefab == null) throw new Exception("Placeholder not found");
        // A null placeholder shows "*".
        phprefab.GetComponentNotNull<TextMeshProUGUI>().text = placeholder ?? "*";
        return go;
    }

    // Declares an icon button

    [NotNull]
    public GameObject BigButton([NotNull] GameObject parent, [CanBeNull] string texture, [CanBeNull] string title,
        [CanBeNull] string desc)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        var go = Instantiate(_BigButtonWithIcon, parent.transform).NN("?");
        if (go == null) throw new NullReferenceException(nameof(go));
        // Any null argument leaves the prefab's own icon or text as it is. Title and Desc are
        // looked up under the child GameObject.
        if (texture != null)
        {
            go.UIIcon(texture);
        }

        if (title != null)
        {
            go.transform.Find("GameObject/Title")
                .NN("?").GetComponentNotNull<TextMeshProUGUI>().text = title;
        }

        if (desc != null)
        {
            go.transform.Find("GameObject/Desc")
                .NN("?").GetComponentNotNull<TextMeshProUGUI>().text = desc;
        }

        return go;
    }

    [NotNull]
    public GameObject ButtonIcon([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        return Instantiate(_IconButton, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ButtonMiniIcon([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        return Instantiate(_MiniIconButton, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ButtonObjectType([NotNull] GameObject parent, [NotNull] ObjectType t,
        Vector3 tooltipPosition = default, Vector2 tooltipPivot = default, Vector2 tooltipAnchor = default)
    {
        var icon = t.GetIcon();
        var go = ButtonIcon(parent).UIIcon(icon);
        // The tooltip content is built by a lambda each time it is needed, not when the button is
        // created.
        return go.UITooltip(() => new ToolTipInfo(t), tooltipPosition, tooltipPivot, tooltipAnchor);
    }

    [NotNull]
    public GameObject LabelIcon([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));
        return Instantiate(_IconLabel, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ButtonLabelIcon([NotNull] GameObject parent)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));

        var go = Instantiate(_LabelButtonWithIcon, parent.transform).NN("?");
        return ApplySprites(go);
    }

    [NotNull]
    private GameObject ApplySprites([NotNull] GameObject go)
    {
        // Every TextMeshProUGUI under the object gets the same sprite asset, and null entries are
        // skipped.
        foreach (var textMeshProUGUI in go.GetComponentsInChildren<TextMeshProUGUI>().NN("?"))
        {
            if (textMeshProUGUI != null) textMeshProUGUI.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
        }

        return go;
    }

    [NotNull]
    public GameObject ButtonLabelWithTwoIcons([NotNull] GameObject parent, [NotNull] UnityAction actionLeft,
        [NotNull] UnityAction actionRight)
    {
        if (parent == null) throw new ArgumentNullException(nameof(parent));

        var go = Instantiate(_LabelButtonWithTwoIcons, parent.transform).NN("?");
        // The arrow images are children named ImageLeft and ImageRight. Each one gets its own icon
        // and action, and both are tinted with the instance ColorSelected.
        var left = go.RealTransformNotNull().Find("ImageLeft").NN("?").gameObject;
        left.UIIcon("Left");
        left.UIAction(actionLeft);
        left.UIColorImage(ColorSelected);
        var right = go.RealTransformNotNull().Find("ImageRight").NN("?").gameObject;
        right.UIIcon("Right");
        right.UIAction(actionRight);
        right.UIColorImage(ColorSelected);
        return go;
    }
}
