/*
 * Builds a browsable window that explains how one object type is produced and used. A search panel
 * lists matching types as buttons. Clicking one, or calling ShowObject, runs SetObject, which
 * records navigation history and rebuilds two panels. The main panel shows the icon, description
 * and detail paragraphs. The input panel first gets the sections about where the type comes from,
 * then the sections about what it yields or feeds. Each section is a header plus buttons that
 * navigate in turn, and a shared counter, num, lets each section be padded to start on an even
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single)] public class ProductionTreeWindowCC : ModalPanel
{
    [NotNull] public GameObject SearchPanel;
    [NotNull] public GameObject InputPanel;
    [NotNull] public GameObject MainPanel;
    [NotNull] public TMP_InputField InputField;
    [NotNull] public WelmeraButton ForwardButton;
    [NotNull] public WelmeraButton BackwardButton;

    [NotNull] [Inject] ObjectTypeTextInfo objectTypeTextInfo;
    [NotNull] [Inject] ObjectTypeRepo objectTypeRepo;
    [NotNull] [Inject] KeyWordProcessor keyWordProcessor;
    [NotNull] [Inject] ObjectTypeTextInfoProduction productionInfo;
    [NotNull] [Inject] IconParser iconParser;
    [NotNull] [Inject] RecipeUtil recipeUtil;

    /// <summary>
    /// Upper bound on how many search results become buttons.
    /// </summary>
    const int searchItemCount = 220000;
    /// <summary>
    /// Count of cells added to the current panel since SetObject last reset it; Justify pads based
    /// on its parity.
    /// </summary>
    int num;
    /// <summary>
    /// Types shown before lastType, used as a stack; its last entry is where the back button goes.
    /// </summary>
    [NotNull] List<ObjectType> backwardHistory = new List<ObjectType>();
    /// <summary>
    /// Types left via the back button, used as a stack; normal navigation clears it.
    /// </summary>
    [NotNull] List<ObjectType> forwardHistory = new List<ObjectType>();
    /// <summary>
    /// Type currently shown; null until the first SetObject, which then has nothing to push onto
    /// history.
    /// </summary>
    ObjectType lastType;

    #pragma warning disable CS0114
    public override string ButtonID => null;
    #pragma warning restore CS0114

    void OnEnable()
    {
        // An empty filter matches every name, so this lists all searchable types.
        FilterSearch("");
        // Removing before adding keeps repeated enables from registering FilterSearch more than
        // once.
        InputField.onValueChanged?.RemoveListener(FilterSearch);
        InputField.onValueChanged?.AddListener(FilterSearch);
        if (lockManager != null)
        {
            lockManager.RegisterInputField(InputField);
        }

        // The navigation buttons are bound only on the first enable; later enables return here.
        if (buttonActionsBound)
        {
            return;
        }

        buttonActionsBound = true;
        ForwardButton.gameObject.UIAction(TryGoForward);
        BackwardButton.gameObject.UIAction(TryGoBackward);
    }

    bool buttonActionsBound;

    void TryGoBackward()
    {
        // Only peeks at the last back entry; SetObject pops it itself.
        if (backwardHistory.Any())
            SetObject(backwardHistory.Last() ?? throw new Exception("back"), true);
    }

    void TryGoForward()
    {
        // With clearForwardHistory false, SetObject pops just this forward entry instead of
        // discarding the whole forward stack.
        if (forwardHistory.Any())
            SetObject(forwardHistory.Last() ?? throw new Exception("forwardHistory"), false, false);
    }

    void FilterSearch([CanBeNull] string arg0)
    {
        string? filter = arg0 ?? "";
        // Matching is case-insensitive and accepts a name that starts with the filter or has a
        // word starting with it. For example, filter "ore" matches "Iron Ore" via " ore" but not
        // "Core". Only types visible to the user and needing an icon are searched, sorted by name.
        var objects = objectTypeRepo.All.Where(t => !t.InvisibleToUser && t.NeedsIcon).Where(t =>
                t.localizedName.ToLower().StartsWith(filter.ToLower())
                || t.localizedName.ToLower().Contains(" " + filter.ToLower()))
            .OrderBy(t => t.localizedName)
            .Take(searchItemCount);
        // Old results go before the new ones are added.
        SearchPanel.ClearChildren();

        foreach (ObjectType o in objects)
        {
            AddButton(SearchPanel, o);
        }
    }

    private void AddButton([NotNull] GameObject parent, [CanBeNull] ObjectType _type)
    {
        // Counted before the checks, so every call advances the cell count.
        num++;
        if (parent == null)
        {
            throw new ArgumentNullException(nameof(parent));
        }

        if (_type == null)
        {
            return;
        }

        uiRepo.ButtonLabelIcon(parent)
            .UIText(_type.localizedName)
            .UIIconTex(_type.GetIcon)
            .UIAction(() => { SetObject(_type, false); });
    }

    void Justify([NotNull] GameObject parent)
    {
        // With an odd count, one empty label is added so the next section begins on an even cell.
        // After a header, spacer and three buttons num is 5, and the blank makes it 6.
        if (num % 2 == 1)
        {
            num++;
            uiRepo.Label(parent).UIText("");
        }
    }

    public void ShowObject([NotNull] ObjectType type)
    {
        ActivatePanel();
        SetObject(type, false);
    }

    /// <summary>
    /// Going back pops the backward stack and pushes the current type onto forward. Going forward
    /// pops forward and pushes the current type onto backward. Anything else clears forward and
    /// pushes the current type onto backward. Trace: show A then B gives back [A]; back shows A
    /// with forward [B]; forward shows B with back [A].
    /// </summary>
    void SetObject([NotNull] ObjectType type, bool isGoingBack, bool clearForwardHistory=true)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Panels are rebuilt from scratch, so the cell count restarts.
        num = 0;
        if (isGoingBack)
        {
            backwardHistory.RemoveAt(backwardHistory.Count - 1);
            forwardHistory.Add(lastType);
        }
        else
        {
            if (lastType != null)
            {
                if (clearForwardHistory)
                {
                    forwardHistory.Clear();
                }
                else
                {
                    forwardHistory.RemoveAt(forwardHistory.Count - 1);
                }
                backwardHistory.Add(lastType);
            }
        }

        lastType = type;
        SetupMainPanel(type);
        // SetupInputPanel clears InputPanel, while SetupOutputPanel appends to it without
        // clearing. Reversing these calls would wipe the output sections.
        SetupInputPanel(type);
        SetupOutputPanel(type);
        UpdateButtonStates();
    }

    void UpdateButtonStates()
    {
        BackwardButton.SetButtonEnabled(backwardHistory.Any());
        ForwardButton.SetButtonEnabled(forwardHistory.Any());
    }

    void SetupOutputPanel([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Output sections go into InputPanel below the input sections and continue the same cell
        // count.
        GameObject parent = InputPanel;
        if (type.abstractWorkshopInfo != null)
        {
            AddSection(parent, "UI.ProducedHere", type.abstractWorkshopInfo.PossibleOutputs.Distinct());
        }


        if (type.mineableInfo != null)
        {
            // The mined result is a recipe string; each parsed name is looked up as a type.
            AddSection(parent, "UI.CanBeMined",
                Util.ParseRecipeString(type.mineableInfo.MinesTo).Select(objectTypeRepo.Get).Distinct());
        }

        if (type.pastureAnimalInfo != null && !string.IsNullOrEmpty(type.pastureAnimalInfo.Yield))
        {
            ObjectType animalYield = objectTypeRepo.Get(type.pastureAnimalInfo.Yield);
            AddSection(parent, "UI.PastureYield.Short", new[] { animalYield });
        }

        AddSection(parent, "UI.ProcessedIn", productionInfo.usedIn(type).Distinct());
        // Only the first element of each pair is shown.
        AddSection(parent, "UI.UsedToProduce", productionInfo.UsedToProduce(type).Select(t => t.Item1).Distinct());
        AddSection(parent, "UI.UsedToConstruct", productionInfo.UsedToConstruct(type).Distinct());
    }

    void SetupInputPanel([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        InputPanel.ClearChildren();
        AddSection(InputPanel, "UI.ProducedIn", productionInfo.usedOut(type).Distinct());
        AddSection(InputPanel, "UI.ProducedFrom", productionInfo.ProducedFrom(type).Distinct());
        AddSection(InputPanel, "UI.MinedFrom", objectTypeTextInfo.MinedFrom(type).Distinct());
        if (type.buildingRecipeInfo != null)
        {
            AddSection(InputPanel, "UI.BuiltFrom", recipeUtil.BuiltFrom(type.buildingRecipeInfo).Distinct());
        }
    }

    void SetupMainPanel([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        MainPanel.ClearChildren();
        // Header button with icon and name at height 45, then the description wrapped at width
        // 400.
        uiRepo.ButtonLabelIcon(MainPanel).UIIcon(type.GetIcon()).UIText(type.localizedName)
            .UIOverrideHeight(45);
        uiRepo.Label(MainPanel).UIText(iconParser.Parse(type.localizedDescStripped))
            .UITextWidth(400)
            .UITextEnableWrapping()
            .UITextParagraphSpacing(20)
            .UITextMargin(10);

        // Paragraphs appear in the order of these calls; each call may add none.
        List<string> paragraphs = new List<string>();
        objectTypeTextInfo.AddDecorationText(paragraphs, type);
        objectTypeTextInfo.AddHousingText(paragraphs, type);
        objectTypeTextInfo.AddSocialText(paragraphs, type);
        objectTypeTextInfo.AddPlantText(paragraphs, type);
        objectTypeTextInfo.AddActorText(paragraphs, type);
        objectTypeTextInfo.AddLocomotiveText(paragraphs, type);
        objectTypeTextInfo.AddClaimText(paragraphs, type);
        objectTypeTextInfo.AddToolText(paragraphs, type);
        objectTypeTextInfo.AddItemText(paragraphs, type);
        objectTypeTextInfo.AddRoadText(paragraphs, type);

        foreach (string paragraph in paragraphs)
        {
            // Icon markup is parsed before keyword processing runs on the result.
            uiRepo.Label(MainPanel)
                .UIText(keyWordProcessor.Process(iconParser.Parse(paragraph), out _))
                .UITextEnableWrapping()
                .UITextParagraphSpacing(20);
        }
    }


    void AddSection([NotNull] GameObject parent, [NotNull] string sectionName,
        [NotNull] IEnumerable<ObjectType> minedFrom)
    {
        // Padding runs even when the section turns out empty, so an empty section can still add a
        // blank cell.
        Justify(parent);
        if (parent == null)
        {
            throw new ArgumentNullException(nameof(parent));
        }

        if (sectionName == null)
        {
            throw new ArgumentNullException(nameof(sectionName));
        }

        if (minedFrom == null)
        {
            throw new ArgumentNullException(nameof(minedFrom));
        }

        // Empty sections get no header at all.
        if (minedFrom.Any())
        {
            // Header plus blank label make two cells, which keeps the parity so the buttons start
            // on an even cell.
            uiRepo.Label(parent).UIText("<size=50%><br><size=100%>" + localization.Get(sectionName) + ":");
            num++;
            uiRepo.Label(parent).UIText("");
            num++;

            foreach (var type in minedFrom)
            {
                AddButton(parent, type);
            }
        }
    }
}
