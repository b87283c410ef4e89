/*
 * Shows the object types the player may build as icon buttons grouped by category, with a search
 * box that filters by name. UpdateUI runs InitCategories, which rebuilds the category buttons from
 * types(), hooks up the search box and then resets to the first category. Choosing a category
 * fires Signal.BuildingCategoryChanged, which Initialize subscribes to UpdateBuildButtons, while
 * searching calls UpdateBuildButtons directly. Buttons are cached per type in buttonBuffer and
 * afterwards only hidden or shown. Clicking one, or submitting a search, passes the type to
 * CreateBuildDo, which starts a road or switches input to the DoBuild action.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Zenject;
using JetBrains.Annotations;

/// This is a panel that allows the player to select a building type to build
public class BuildPanel : ModalPanel, IInitializable, IDisposable
{
    [NotNull]
    public GameObject buttonContainer;

    [NotNull]
    public GameObject categoryContainer;

    /// <summary>
    /// Category shown until ResetSearch picks the first one; UpdateSearch sets it to "search" while
    /// a filter is active.
    /// </summary>
    private string selectedCategory = "Logistics";

    [NotNull]
    private Dictionary<ObjectType, GameObject> buttonBuffer = new Dictionary<ObjectType, GameObject>();

    [NotNull]
    public TMP_InputField SearchBox;

    [Inject, NotNull]
    private UnlockChecker unlockChecker;

    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject, NotNull]
    private TagRepo tagRepo;

    [Inject, NotNull]
    private BuildingCategoryRepo buildingCategoryRepo;

    [InjectOptional] private BuildTools.RoadLayer roadLayer;

    [CanBeNull]
    public WelmeraButton BuildMenuButton;

    [Inject]
    private void Check()
    {
        if (categoryContainer == null)
        {
            throw new NullReferenceException("categoryContainer");
        }

        if (buttonContainer == null)
        {
            throw new NullReferenceException("buttonContainer");
        }
    }

    public override bool DeactivateKeys => false;

    public override bool DarkBackground => false;

    public override string ButtonID => "Build";

    /// <summary>
    /// One-shot flag: when true, the next ResetSearch keeps the search text and the current
    /// category, then clears the flag.
    /// </summary>
    public bool skipClearCategory;

    [CanBeNull]
    private string filter;

    private List<string> categories;

    public override void UpdateUI()
    {
        InitCategories();
    }

    public static bool UserCanBuild([NotNull] ObjectType t)
    {
        // A type is offered only if it has a recipe, neither it nor its base info is hidden from
        // the user, and its base info allows direct building. In demo builds it must also be
        // marked as available in the demo.
        return t.recipeInfo != null && !t.InvisibleToUser && !t.baseInfo.InvisibleToUser && !t.baseInfo.CannotBuildDirectly && (!DemoState.DEMO || t.AvailableInDemo);
    }

    [NotNull]
    [Pure]
    public virtual IEnumerable<ObjectType> types()
    {
        return objectTypeRepo.All.Where(UserCanBuild).Where(t => t != null).OrderBy((t) => t.localizedName);
    }

    public void InitCategories()
    {
        // Category names come only from buildable types, so a category with no such type gets no
        // button. Sorting them alphabetically decides which category ResetSearch selects first.
        categories = types().Where((t) => t != null).Select((t) => t.Category()).Distinct().OrderBy((c) => c).ToList();

        if (categoryContainer == null)
        {
            throw new NullReferenceException("categoryContainer");
        }

        categoryContainer.ClearChildren();

        foreach (string category in categories)
        {
            if (category == null)
            {
                continue;
            }

            AddCategoryButton(category);
        }

        if (BuildMenuButton != null)
        {
            BuildMenuButton.SetButtonHighlighted(true);
        }

        UpdateBuildButtons();

        if (SearchBox != null)
        {
            // Removing before adding keeps a single listener, even though InitCategories runs on
            // every UpdateUI.
            SearchBox.onValueChanged?.RemoveListener(UpdateSearch);
            SearchBox.onValueChanged?.AddListener(UpdateSearch);

            if (lockManager != null)
            {
                lockManager.RegisterInputField(SearchBox);
            }

            // If the panel opens while a category hotkey is still held, focus goes straight to the
            // search box and keys are locked through lockManager.
            if (Input.GetButton("BuildCatFood") || Input.GetButton("BuildCatHouse") || Input.GetButton("BuildCatLogistics") || Input.GetButton("BuildCatMisc") || Input.GetButton("BuildCatWorkshop"))
            {
                if (lockManager != null)
                {
                    lockManager.keysLocked = true;
                }

                SearchBox.Select();
                SearchBox.ActivateInputField();
            }

            SearchBox.onSubmit?.RemoveListener(SearchSubmit);
            SearchBox.onSubmit?.AddListener(SearchSubmit);
        }

        ResetSearch();
    }

    /// <summary>
    /// Enter picks the first filtered result, which is sorted by name; with no match nothing
    /// happens.
    /// </summary>
    private void SearchSubmit([CanBeNull] string a)
    {
        if (SearchBox == null || SearchBox.text == null)
        {
            return;
        }

        var t = TypesMatchingFilter().FirstOrDefault();

        if (t != null)
        {
            OnClickBuildingType(t);
        }
    }

    private void ResetSearch()
    {
        if (!skipClearCategory)
        {
            SearchBox.text = "";
            UpdateSearch(null);

            if (categories != null)
            {
                // SetCategory also clears any filter and fires the category signal, which redraws
                // the buttons.
                SetCategory(categories.First());
            }
        }

        skipClearCategory = false;
    }

    private void UpdateSearch([CanBeNull] string searchstring)
    {
        // A null or empty string leaves filter and category unchanged, so the call from
        // ResetSearch does nothing by itself.
        if (searchstring == null || searchstring.Length < 1)
        {
            return;
        }

        filter = searchstring;
        // Refreshes the buttons directly; no category signal is fired here.
        selectedCategory = "search";
        UpdateBuildButtons();
    }

    private void AddCategoryButton([NotNull] string _cat)
    {
        // Unknown names are logged and skipped, so one bad category does not stop the others from
        // being added.
        BuildingCategoryInfo cat = buildingCategoryRepo.Categories.FirstOrDefault((c) => c.CategoryName == _cat);

        if (cat == null)
        {
            Debug.LogException(new Exception("Invalid building category " + _cat + "."));

            return;
        }

        // Takes the icon from IconTextureBuffer, falling back to the icon of the object type
        // registered under the same key.
        Texture2D catIcon = IconTextureBuffer.Get(cat.Icon) ?? objectTypeRepo.SafeGet(cat.Icon)?.GetIcon();

        // Highlight and colour are callbacks tied to Signal.BuildingCategoryChanged that compare
        // against selectedCategory, and the tooltip text key is "BuildingType." plus the category
        // name.
        uiRepo.ButtonIcon(categoryContainer)
          .UIIcon(catIcon)
          .UIDisableBackground()
          .UIDisableHighlight()
          .UIAction(() => SetCategory(cat.CategoryName))
          .UIHighlighted(() => selectedCategory == cat.CategoryName, typeof(Signal.BuildingCategoryChanged))
          .UIColorImage(() => selectedCategory == cat.CategoryName ? uiRepo.colorHighlighted : uiRepo.ColorSelected, typeof(Signal.BuildingCategoryChanged))
          .UITooltip("BuildingType." + cat.CategoryName, TooltipPosition, new Vector2(0, 1))
          ;
    }

    public void SetCategory([CanBeNull] string cat)
    {
        // Null is rejected. Clearing filter makes UpdateBuildButtons show this category instead of
        // search results.
        selectedCategory = cat ?? throw new ArgumentNullException(nameof(cat));
        filter = null;
        signalBus.Fire<Signal.BuildingCategoryChanged>();
    }

    private void UpdateBuildButtons()
    {
        // Unity's overloaded equality treats a destroyed component as null, so a signal that
        // arrives after the panel is destroyed stops here.
        if (this == null)
        {
            return;
        }

        if (buttonContainer == null || buttonContainer.Equals(null))
        {
            throw new NullReferenceException("buttonContainer");
        }

        // Every cached button is hidden first, then CreateButton reactivates or creates the ones
        // to show. A reused button keeps the position in buttonContainer it got when it was first
        // created.
        foreach (var button in buttonBuffer.Values)
        {
            button.SetActive(false);
        }

        if (filter != null)
        {
            var typesMatchingFilter = TypesMatchingFilter();

            foreach (ObjectType type in typesMatchingFilter)
            {
                CreateButton(type);
            }
        }
        else
        {
            var typesInCategory = types().Where((t) => t != null && t.Category() == selectedCategory).OrderBy((t) => t.localizedName);

            foreach (ObjectType type in typesInCategory)
            {
                CreateButton(type);
            }
        }
    }

    [NotNull, ItemNotNull]
    private IEnumerable<ObjectType> TypesMatchingFilter()
    {
        // Matches a case-insensitive substring of the localized name, sorts and keeps at most 20;
        // for example, filter "MILL" matches "Sawmill". When filter is null or empty every type
        // passes, so the result is the first 20 alphabetically.
        return types().Where((t) => string.IsNullOrEmpty(filter) || (t != null && t.localizedName.ToLower().Contains(filter.ToLower()))).Where((t) => t != null).OrderBy((t) => t.localizedName).Take(20);
    }

    #region Debug overrides
    /// <summary>
    /// Virtual so DebugBuildPanel can treat every type as buildable; here the answer comes from
    /// UnlockChecker.
    /// </summary>
    public virtual bool Buildable([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        return unlockChecker.Buildable(type);
    }

    private string GetString([NotNull] ObjectType t)
    {
        // Appends the player's count of this type: 3 existing Sawmills give "Sawmill (3)", while a
        // count of zero gives the bare name.
        int count = tagRepo.CountObjects(t, Faction.Player);

        if (count > 0)
        {
            return $"{t.localizedName} ({count})";
        }

        return t.localizedName;
    }
    #endregion

    private void CreateButton([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // A cached button is simply shown again, and its label, including the count from
        // GetString, is the one computed when it was created.
        if (buttonBuffer.ContainsKey(type))
        {
            buttonBuffer[type].SetActive(true);

            return;
        }

        // Buildable is passed as a callback tied to Signal.BuildableOptionsChanged, so the
        // button's active state is not fixed when it is created.
        var button = uiRepo.ButtonLabelIcon(buttonContainer)
          .UIIcon(type.GetIcon())
          .UIIconSize(30)
          .UIText(GetString(type))
          .UITooltip(() => new ToolTipInfo(type), TooltipPosition, new Vector2(0, 1))
          .UIActive(() => Buildable(type), typeof(Signal.BuildableOptionsChanged))
          .UITextWidth(180)
          .UIAction(() => OnClickBuildingType(type))
          ;

        buttonBuffer.Add(type, button);
    }

    private Vector2 TooltipPosition
    {
        get
        {
            var pos = Vector2.zero;

            RectTransform transform = GetComponent<RectTransform>();

            if (transform != null)
            {
                // Shifts right by the panel's width plus 100 and up by its height plus 100, so a
                // 200x300 panel at the origin gives (300, 400). Without a RectTransform the result
                // is (0, 0).
                pos = (transform.position + (transform.sizeDelta.x + 85 + 15) * Vector3.right + (transform.sizeDelta.y + 100) * Vector3.up);
            }

            return pos;
        }
    }

    public virtual void CreateBuildDo([NotNull] ObjectType _type)
    {
        if (_type == null)
        {
            throw new ArgumentNullException(nameof(_type));
        }

        // Without an input manager the click has no effect.
        if (inputManager != null)
        {
            // Types with connected decoration info go to the road layer when one was injected;
            // otherwise they fall through to the normal build action.
            if (_type.connectedDecorationInfo != null && roadLayer != null)
            {
                roadLayer.StartNewRoad(_type);

                return;
            }

            // The action registered as "DoBuild" must be a DoBuild; anything else throws.
            if (!(inputManager.SetAction("DoBuild") is DoBuild doBuild))
            {
                throw new ArgumentNullException(nameof(doBuild));
            }

            doBuild.SetType(_type);
        }
    }

    private void OnClickBuildingType([NotNull] ObjectType _type)
    {
        if (_type == null)
        {
            throw new ArgumentNullException(nameof(_type));
        }

        CreateBuildDo(_type);
    }

    [Inject]
    public void Initialize()
    {
        // Paired with Dispose, which removes the subscription when the panel is disposed.
        signalBus.Subscribe<Signal.BuildingCategoryChanged>(UpdateBuildButtons);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.BuildingCategoryChanged>(UpdateBuildButtons);
    }
}
