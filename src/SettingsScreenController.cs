/*
 * Builds the settings screen as one block per setting category, each block starting with a
 * localized category label followed by one control per setting. The panel is filled in units of
 * columncount cells, so blank labels pad out every row. Each control's text, icon, colour and
 * enabled state are bound to GameSettingsChanged, which UpdateUI fires after rebuilding so the
 * controls show current values.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class SettingsScreenController : ModalPanel
{
    [Inject, NotNull] private PlayerSettings? playerSettings;
    [NotNull] public GameObject? mainPanel;

    /// <summary>
    /// Must be positive, since FillRow takes i modulo this value.
    /// </summary>
    public int columncount = 5;
    /// <summary>
    /// When false, settings flagged OnlyMainMenu are shown disabled.
    /// </summary>
    public bool mainMenu = true;

    public override string ButtonID => null;

    void Awake()
    {
        if (mainPanel == null)
            throw new NullReferenceException(nameof(mainPanel));
    }

    public override void UpdateUI()
    {
        // The panel is cleared first, so repeated calls rebuild rather than append.
        mainPanel.ClearChildren();
        Debug.Log("Setting.AllSettings.Count() = " + playerSettings.AllSettings().Count());
        var categories =
            playerSettings.AllSettings().Where(e => e != null).Select(s => s.category).Distinct();
        foreach (var cat in categories)
        {
            AddCategory(cat);
        }

        signalBus.Fire<Signal.GameSettingsChanged>();
    }

    private void AddCategory([NotNull] string cat)
    {
        // Counting starts at 1 because the category label occupies the first cell. With
        // columncount 5: the label plus four blanks make i 5; three settings take i to 8; two more
        // blanks bring it to 10, so each category begins on a fresh row.
        var i = 1;
        uiRepo.Label(mainPanel)
            .UIText(localization.Get("Settings.Category." + cat) + ":")
            .UITextMargin(new Vector4(10, 15, 0, 0));
        FillRow(ref i);
        foreach (var setting in playerSettings.AllSettings().Where(s => s != null && s.category == cat))
        {
            CreateSettingButton(setting);
            i++;
        }

        FillRow(ref i);
    }

    private void FillRow(ref int i)
    {
        // Appends empty labels until i is a multiple of columncount; when it already is, nothing
        // is added.
        while (i % columncount != 0)
        {
            uiRepo.Label(mainPanel).UIText("");
            i++;
        }
    }

    private void CreateSettingButton([NotNull] Setting _setting)
    {
        var setting = _setting;
        switch (setting.type)
        {
            // Binary settings toggle on click; value 1 shows the Check icon and the selected
            // colour, and any other value shows Close and the normal colour.
            case Setting.SettingType.Binary:
                uiRepo.ButtonLabelIcon(mainPanel)
                    .UIText(() => localization.Get("Settings." + setting.name), typeof(Signal.GameSettingsChanged))
                    .UITooltip("Settings." + setting.name)
                    .UIEnabled(() => mainMenu || !setting.OnlyMainMenu, typeof(Signal.GameSettingsChanged))
                    .UIIconName(() => setting.value == 1 ? "Check" : "Close", typeof(Signal.GameSettingsChanged))
                    .UIAction(() => { setting.Toggle(); })
                    .UIColorImage(() => setting.value == 1 ? uiRepo.ColorSelected : uiRepo.ColorNormal,
                        typeof(Signal.GameSettingsChanged));
                break;
            // Number and String settings get the same control: the two icon buttons call OnLeft
            // and OnRight, and the label shows the setting's display function applied to its
            // value, value string and localization, which is why a missing display function throws
            // here.
            case Setting.SettingType.Number:
            {
                var display = setting.display;
                if (display == null)
                    throw new NullReferenceException(nameof(display));
                uiRepo.ButtonLabelWithTwoIcons(mainPanel, () => { setting.OnLeft(); },
                        () => { setting.OnRight(); })
                    .UIEnabled(() => mainMenu || !setting.OnlyMainMenu, typeof(Signal.GameSettingsChanged))
                    .UIText(() =>
                        localization.Get("Settings." + setting.name) + ": " +
                        display(setting.value, setting.valueString, localization), typeof(Signal.GameSettingsChanged))
                    .UITooltip("Settings." + setting.name);
            }
                break;
            case Setting.SettingType.String:
            {
                var display = setting.display;
                if (display == null)
                    throw new NullReferenceException(nameof(display));
                uiRepo.ButtonLabelWithTwoIcons(mainPanel, () => { setting.OnLeft(); },
                        () => { setting.OnRight(); })
                    .UIEnabled(() => mainMenu || !setting.OnlyMainMenu, typeof(Signal.GameSettingsChanged))
                    .UIText(() =>
                        localization.Get("Settings." + setting.name) + ": " +
                        display(setting.value, setting.valueString, localization), typeof(Signal.GameSettingsChanged))
                    .UITooltip("Settings." + setting.name);
            }
                break;
        }
    }
}
