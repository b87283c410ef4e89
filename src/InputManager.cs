/*
 * Owns the player's current tool action: SetAction builds an AbstractDo through the factory after
 * deactivating the previous one, then updates the hint text, cursor and drag mode and fires
 * UIActionChanged, and Update drives the active action each frame. Cancel peels back one layer at
 * a time (the action, modal panel, blueprint or selection) and opens the game menu when none is
 * left. Start locates the UI canvas and hint label and registers hotkeys; Initialize and Dispose
 * pair the InputBroadcast subscription that lets signals set actions by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, scene: 1)]
public class InputManager : MonoBehaviour, IInitializable, IDisposable
{
    /// <summary>
    /// Static, so it is shared by all instances and holds the canvas visibility from the last
    /// ToggleUI.
    /// </summary>
    public static bool UIActive = true;

    public AbstractDo currentAction;

    /// <summary>
    /// Unlike currentAction, this is not cleared on deactivation, so it keeps the most recent
    /// action.
    /// </summary>
    public AbstractDo lastAction;

    public TextMeshProUGUI ActionHintText;

    [CanBeNull]
    [Inject]
    private HotkeyManager hotkeyManager;

    [NotNull]
    [Inject]
    private UIActionFactory actionFactory;

    [NotNull]
    [Inject]
    private CursorRepo cursorRepo;

    [NotNull]
    [Inject]
    private SignalBus signalBus;

    [NotNull]
    [Inject]
    private KeyWordProcessor keyWordProcessor;

    [InjectOptional]
    private BuildableOverlay buildableOverlay;

    [InjectOptional]
    private DragProcessor dragProcessor;

    [InjectOptional]
    private BlueprintManager blueprintManager;

    [InjectOptional]
    private GameController gameController;

    [InjectOptional]
    private WelmeraButtonLockerHighlighter highlighter;

    [InjectOptional]
    private SelectionController selectionController;

    private GameObject UI_Canvas;

    [NotNull]
    public T SetAction<T>() where T : AbstractDo
    {
        DeactivateCurrentAction();
        T val = actionFactory.FromType<T>();
        if (val == null)
        {
            throw new NullReferenceException("a");
        }
        SetAction(val);
        return val;
    }

    [NotNull]
    public AbstractDo SetAction([NotNull] string v)
    {
        // Runs before the null check, so a null argument still clears the current action before
        // throwing.
        DeactivateCurrentAction();
        if (v == null)
        {
            throw new ArgumentNullException("v");
        }
        SetAction(actionFactory.FromTypeString(v));
        return (currentAction == null) ? throw new ArgumentException("Action " + v + " could not be created") : currentAction;
    }

    private void SetAction([NotNull] AbstractDo a)
    {
        // Fields are set before anything else, so listeners of the signal fired last see the new
        // action.
        lastAction = currentAction = a;
        if (dragProcessor != null)
        {
            dragProcessor.useCorrectedPosition = a.UseCorrectedMousePosition();
        }
        if (ActionHintText != null)
        {
            ActionHintText.text = keyWordProcessor.Process(a.HintText(), out var _);
        }
        SetCursor(a.CursorIcon());
        signalBus.Fire<Signal.UIActionChanged>();
    }

    private void Update()
    {
        if (currentAction != null)
        {
            currentAction.Update();
        }
    }

    /// <summary>
    /// Modal panels, hint and overlay are always cleared; the cursor reset, button unhighlight and
    /// signal happen only when an action was active.
    /// </summary>
    public void DeactivateCurrentAction()
    {
        ModalPanel.DeactivateAll();
        if (ActionHintText != null)
        {
            ActionHintText.text = null;
        }
        if (buildableOverlay != null)
        {
            buildableOverlay.Deactivate();
        }
        AbstractDo abstractDo = currentAction;
        if (abstractDo != null)
        {
            abstractDo.Deactivate();
            SetCursor(cursorRepo.normal);
            string text = abstractDo.ButtonID();
            if (text != null)
            {
                highlighter?.SetButtonHighlighted(text, highlighted: false);
            }
            currentAction = null;
            signalBus.Fire<Signal.UIActionChanged>();
        }
    }

    public void CreateAction([NotNull] string type)
    {
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }
        SetAction(type);
    }

    private void Start()
    {
        // The canvas is the one whose transform is named "Canvas"; if none exists, ToggleUI does
        // nothing.
        UI_Canvas = FindObjectsOfType<Canvas>()?.FirstOrDefault((Canvas c) => c != null && c.RealTransform()?.name == "Canvas")?.gameObject;
        ActionHintText = GameObject.Find("ActionHint")?.GetComponent<TextMeshProUGUI>();
        Debug.Log($"ActionHintText = {ActionHintText}");
        SetCursor(cursorRepo.normal);
        if (hotkeyManager != null)
        {
            // Start runs once per component, matching AddHotkeys' single-call requirement.
            hotkeyManager.AddHotkeys();
        }
    }

    private void SetCursor([CanBeNull] Texture2D tex)
    {
        if (tex == null)
        {
            throw new ArgumentNullException("tex");
        }
        Cursor.SetCursor(tex, new Vector2(3f, 3f), CursorMode.Auto);
    }

    public void ToggleUI()
    {
        if (UI_Canvas != null)
        {
            // Taken from the canvas's own state rather than flipped from the static, so the two
            // cannot drift apart.
            UIActive = !UI_Canvas.activeSelf;
            UI_Canvas.SetActive(UIActive);
            signalBus.Fire(new Signal.ToggleUIVisibility(UIActive));
        }
    }

    public void CancelByHotkey()
    {
        // With the UI hidden, Cancel only brings it back; the next press cancels.
        if (UI_Canvas != null && !UI_Canvas.activeSelf)
        {
            ToggleUI();
        }
        else
        {
            Cancel();
            selectionController?.ClearSelection();
        }
    }

    public void Cancel(bool openMenu = true)
    {
        if (ActionHintText != null)
        {
            ActionHintText.text = null;
        }
        // The menu opens only when the blueprint manager and selection controller both exist and
        // everything is empty; if either is missing, the else branch runs.
        if (currentAction == null && ModalPanel.currentPanel == null && blueprintManager != null && blueprintManager.blueprint == null && selectionController != null && selectionController.SelectedObject == null)
        {
            if (openMenu && gameController != null)
            {
                gameController.ActivatePanel();
            }
        }
        else
        {
            // Captured before DeactivateCurrentAction sets currentAction to null.
            bool flag = currentAction != null && currentAction is DoBuild;
            DeactivateCurrentAction();
            if (ModalPanel.currentPanel != null)
            {
                ModalPanel.currentPanel.ActivatePanel();
            }
            if (blueprintManager != null)
            {
                blueprintManager.Clear();
            }
            if (flag)
            {
                // Includes inactive panels and skips the debug variant; skipClearCategory is set
                // before activation.
                BuildPanel buildPanel = Resources.FindObjectsOfTypeAll<BuildPanel>()?.FirstOrDefault((BuildPanel p) => p != null && !(p is DebugBuildPanel));
                if (buildPanel != null)
                {
                    buildPanel.skipClearCategory = true;
                    buildPanel.ActivatePanel();
                }
            }
        }
    }

    public void OnSelect([CanBeNull] GameObject objects, [NotNull] IEnumerable<Tile> tiles)
    {
        currentAction?.OnSelect(objects, tiles);
    }

    public void Initialize()
    {
        signalBus.Subscribe<Signal.InputBroadcast>(OnInput);
    }

    private void OnInput([NotNull] Signal.InputBroadcast obj)
    {
        // Unity's overloaded equality makes this false once the component is destroyed, so a late
        // broadcast does nothing.
        if (this != null && obj.name != null)
        {
            SetAction(obj.name);
        }
    }

    public void Dispose()
    {
        // TryUnsubscribe does not throw when no subscription exists.
        signalBus.TryUnsubscribe<Signal.InputBroadcast>(OnInput);
    }
}
