/*
 * Drives the info panel of a selected train factory. Initialize stores the factory, and UpdateUI
 * builds a title, one button per object type with locomotive info and a hidden warning label.
 * Buttons and label refresh on a new selection and every second.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class TrainFactoryIPC : AbstractIPC
{
    [Inject, NotNull] public ObjectTypeRepo objectTypeRepo;

    public TrainFactoryCC selectedFactory;

    /// <summary>
    /// Both helpers treat a null factory as unable to build. BuildTrain checks again because state
    /// can change between an enabled refresh and the click.
    /// </summary>
    private bool CanBuildTrain  ([NotNull] ObjectType type) => selectedFactory!=null &&  selectedFactory.CanBuildTrain(type);
    private void BuildTrain     ([NotNull] ObjectType type)
    {
        if (selectedFactory!=null && selectedFactory.CanBuildTrain(type))
            selectedFactory.BuildTrain(type);
    }

    public override void Initialize([NotNull] object o)
    {
        // The as cast leaves the field null for any other object, and every method then does
        // nothing.
        selectedFactory=o as TrainFactoryCC;
    }

    string WarningText()
    {
        // The question mark shows when no factory is selected.
        if (selectedFactory == null) return "?";
        if (!selectedFactory.Segmentfree) return localization.Get("UI.BuildTrain.NoFreeSegment");
        return localization.Get("UI.BuildTrain.SelectTrainToBuild");
     
    }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject)
            .UIText(localization.Get("UI.BuildTrain"));
        var grid = uiRepo.IconGridContainer(gameObject);
        foreach (var t in objectTypeRepo.All.Where(t => t.locomotiveInfo!=null))
        {
            // Each lambda below captures this per-iteration local.
            var type = t;
            uiRepo.ButtonObjectType(grid,type)
                .UIAction((UnityAction)(() => BuildTrain(type)))
                .UIEnabled(() => CanBuildTrain(type), typeof(Signal.InfoPanelNewSelection), typeof(Signal.EverySecond))
                .UIText(""+t.locomotiveInfo?.Price);
        }
        uiRepo.Label(gameObject)
            .UIActive(false)
            .UIText(WarningText,
                typeof(Signal.InfoPanelNewSelection),
                typeof(Signal.EverySecond));
    }
}
