/*
 * Keeps two tables from input-button name to callback and polls them: callbacks in OnKeyActions
 * run on every frame their button is held, those in OnKeyDownActions only on the frame it is
 * pressed. AddHotkeys fills both tables and is called from InputManager.Start; CheckKeys is called
 * each frame by KeyLockManager.Update while keys are not locked. Optional injections are null in
 * scenes that lack those objects, so the callbacks that use them check first. Tool hotkeys listed
 * in hotkeys switch InputManager's current action by type name, unless a map tutorial lock blocks
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, lazy: false, scene: 1)]
public class HotkeyManager
{
    /// <summary>
    /// Held-button callbacks, used for camera scroll and zoom so they act continuously.
    /// </summary>
    [NotNull] private readonly Dictionary<string, Action> OnKeyActions = new Dictionary<string, Action>();

    [NotNull] private readonly Dictionary<string, Action> OnKeyDownActions = new Dictionary<string, Action>();

    [InjectOptional]
    private CameraTarget cameraTarget;

    [InjectOptional]
    private CameraController cameraController;

    [InjectOptional]
    private CinematicCameraController cinematicCameraController;

    [InjectOptional]
    private SettlerManagementScreen settlerManagementScreen;

    [InjectOptional]
    private LazyInject<BuildTools.TrackLayer> trackLayer;

    [InjectOptional]
    private LazyInject<BuildTools.RoadLayer> roadLayer;

    [InjectOptional]
    private MessageLogController messageLogController;

    [InjectOptional]
    private InventoryTrackerScreen inventoryTrackerScreen;

    [InjectOptional]
    private GameSpeed gameSpeed;

    [InjectOptional]
    private GameController gameController;

    [NotNull]
    [Inject]
    private ObjectiveWatchdog objectiveWatchdog;

    /// <summary>
    /// Maps a button name to the action type name given to InputManager.SetAction(string); each
    /// entry becomes a press hotkey in AddHotkeys.
    /// </summary>
    [NotNull]
    private readonly Dictionary<string, string> hotkeys = new Dictionary<string, string>
    {
        ["Mine"] = "DoMine",
        ["Grove"] = "DoGrove",
        ["Farm"] = "DoFarm",
        ["Pasture"] = "DoPasture",
        ["Conv"] = "DoConvBuildStart",
        ["Stockpile"] = "DoStockpile",
        ["RemoveZone"] = "DoRemoveZone",
        ["CancelOrder"] = "DoCancelOrder"
    };

    [NotNull]
    [Inject]
    private QuickSaver quickSaver;

    [NotNull]
    [Inject]
    private Localization localization;

    [NotNull]
    [Inject]
    private GameSpeed speed;

    [NotNull]
    [Inject]
    private MapInfo mapInfo;

    [NotNull]
    [Inject]
    private InputManager inputManager;


    [NotNull]
    [Inject]
    private InputUtil inputUtil;

    /// <summary>
    /// Each key must be a button defined in Unity's input settings, or GetButton throws; callbacks
    /// must not register hotkeys, since changing a Dictionary during enumeration throws.
    /// </summary>
    public void CheckKeys()
    {
        foreach (KeyValuePair<string, Action> onKeyAction in OnKeyActions)
        {
            if (Input.GetButton(onKeyAction.Key))
            {
                onKeyAction.Value?.Invoke();
            }
        }
        foreach (KeyValuePair<string, Action> onKeyDownAction in OnKeyDownActions)
        {
            if (Input.GetButtonDown(onKeyDownAction.Key))
            {
                onKeyDownAction.Value?.Invoke();
            }
        }
    }

    /// <summary>
    /// Must run once per instance: Dictionary.Add throws on a repeated key, so a second call fails
    /// at the first registration.
    /// </summary>
    public void AddHotkeys()
    {
        AddHotkeyDown("ToggleUI", inputManager.ToggleUI);
        AddHotkeyDown("Pause", speed.Toggle);
        // Quick save and load are not bound in demo builds; loading goes through a localized
        // confirmation first.
        if (!DemoState.DEMO)
        {
            AddHotkeyDown("QuickSave", delegate
            {
                quickSaver.Save();
            });
            AddHotkeyDown("QuickLoad", delegate
            {
                ConfirmationController.Open(quickSaver.Load, null, localization.Get("UI.Confirm.Load"));
            });
        }
        AddHotkeyDown("ColonistScreen", delegate
        {
            if (settlerManagementScreen != null)
            {
                settlerManagementScreen.ActivatePanel();
            }
        });
        AddHotkeyDown("MessageLog", delegate
        {
            if (messageLogController != null)
            {
                messageLogController.ActivatePanel();
            }
        });
        AddHotkeyDown("Track", delegate
        {
            if (inputManager != null)
            {
                inputManager.SetAction<DoTrackBuildStart>();
            }
        });
        AddHotkeyDown("Road", delegate
        {
            if (roadLayer != null && roadLayer.Value != null)
            {
                roadLayer.Value.ActivatePanel();
            }
        });
        AddHotkeyDown("Inventory", delegate
        {
            if (inventoryTrackerScreen != null)
            {
                inventoryTrackerScreen.ActivatePanel();
            }
        });
        AddHotkeyDown("Speed0", delegate
        {
            if (gameSpeed != null)
            {
                gameSpeed.Toggle();
            }
        });
        AddHotkeyDown("Speed1", delegate
        {
            if (gameSpeed != null)
            {
                gameSpeed.Set(1f);
            }
        });
        AddHotkeyDown("Speed2", delegate
        {
            if (gameSpeed != null)
            {
                gameSpeed.Set(2f);
            }
        });
        AddHotkeyDown("Speed4", delegate
        {
            if (gameSpeed != null)
            {
                gameSpeed.Set(4f);
            }
        });
        // The button alone does nothing; Control must be held as well.
        AddHotkeyDown("BugReport", delegate
        {
            if (inputUtil.control() && gameController != null)
            {
                gameController.BugReport();
            }
        });
        // Each category key opens the build panel on that category; misc maps to the category
        // string "None".
        AddHotkeyDown("BuildCatHouse", delegate
        {
            OpenBuildPanel("Decoration");
        });
        AddHotkeyDown("BuildCatFood", delegate
        {
            OpenBuildPanel("Food");
        });
        AddHotkeyDown("BuildCatLogistics", delegate
        {
            OpenBuildPanel("Logistics");
        });
        AddHotkeyDown("BuildCatMisc", delegate
        {
            OpenBuildPanel("None");
        });
        AddHotkeyDown("BuildCatWorkshop", delegate
        {
            OpenBuildPanel("Workshop");
        });
        // Camera keys are bound only when a CameraTarget was injected; without one the camera has
        // no keyboard control.
        CameraTarget cameraTarget = this.cameraTarget;
        if (cameraTarget != null)
        {
            if (cinematicCameraController != null)
            {
                AddHotkeyDown("CinematicCamera", cinematicCameraController.KeyPress);
            }
            AddHotkey("ScrollUp", cameraTarget.ScrollUp);
            AddHotkey("ScrollDown", cameraTarget.ScrollDown);
            AddHotkey("ScrollLeft", cameraTarget.ScrollLeft);
            AddHotkey("ScrollRight", cameraTarget.ScrollRight);
            // Zoom uses unscaled time, so its speed ignores game speed and pause; held for one
            // second at any frame rate the deltas add up to about 1, negative for zooming in.
            AddHotkey("ZoomInCamera", delegate
            {
                if (cameraController != null)
                {
                    cameraController.AddZoom(0f - Time.unscaledDeltaTime);
                }
            });
            AddHotkey("ZoomOutCamera", delegate
            {
                if (cameraController != null)
                {
                    cameraController.AddZoom(Time.unscaledDeltaTime);
                }
            });
        }
        using (IEnumerator<KeyValuePair<string, string>> enumerator = hotkeys.AsEnumerable<KeyValuePair<string, string>>().NN("?").GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                // Copied per iteration so each callback captures its own entry.
                var hotkey = enumerator.Current;
                if (hotkey.Key != null)
                {
                    AddHotkeyDown(hotkey.Key, delegate
                    {
                        if (hotkey.Value != null)
                        {
                            // Lock identifiers are gathered from the map's LockButtonInfo entries
                            // on each press, so buttons unlocked later by objectives take effect
                            // without re-registering.
                            var lockKeys = mapInfo.CIs<LockButtonInfo>().SelectMany(lbi => lbi.Identifiers);
                            // A key listed by a lock and not yet in UnlockedButtons is refused
                            // with a log line instead of switching the action.
                            if (lockKeys != null && lockKeys.Contains(hotkey.Key) && !objectiveWatchdog.UnlockedButtons.Contains(hotkey.Key))
                            {
                                Debug.Log("Blocked action " + hotkey.Key + " due to tutorial lock");
                            }
                            else
                            {
                                inputManager.SetAction(hotkey.Value);
                            }
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects, so a hidden panel is found; at least one
    /// BuildPanel must be loaded, as First throws on an empty sequence. The panel is activated only
    /// if inactive, then switched to the category.
    /// </summary>
    private static void OpenBuildPanel([NotNull] string type)
    {
        BuildPanel buildPanel = Resources.FindObjectsOfTypeAll<BuildPanel>().NN("?").First();
        if (buildPanel != null)
        {
            if (!buildPanel.gameObject.activeSelf)
            {
                buildPanel.ActivatePanel();
            }
            buildPanel.SetCategory(type);
        }
    }

    private void AddHotkey([NotNull] string key, [NotNull] Action action)
    {
        OnKeyActions.Add(key, action);
    }

    /// <summary>
    /// A button name can appear in both tables, once in each; a repeat within one table throws.
    /// </summary>
    private void AddHotkeyDown([NotNull] string key, [NotNull] Action action)
    {
        OnKeyDownActions.Add(key, action);
    }
}
