/*
 * Keeps a selection arrow attached to the current selection. It updates only when SelectionChanged
 * fires: Initialize subscribes ProcessUpdate and Dispose unsubscribes it. ProcessUpdate creates
 * the arrow lazily and parents it either to the selected object or to the zone of the first
 * selected tile that has one, and hides it otherwise.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, scene: 1)]
public class OutlineManager : MonoBehaviour, IInitializable,IDisposable
{
    private GameObject                CurrentSelectionArrow;
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private ObjectFactory       objectFactory;
    [Inject] [NotNull] private ObjectTypeRepo      objectTypeRepo;
    [Inject] [NotNull] private SignalBus           signalBus;
    private void CreateSelectionArrowIfRequired()
    {
        if (CurrentSelectionArrow == null)
            CurrentSelectionArrow = objectFactory.Create(objectTypeRepo.Get("SelectionArrow"), 1, 1, null, 2, 0, -1, Faction.Neutral, true);
    }

    private void ProcessUpdate()
    {
        CreateSelectionArrowIfRequired();
        if (selectionController.SelectedObject != null)
        {
            PlaceSelectionMarker(selectionController.SelectedObject);
        }
        else if (selectionController.SelectedTiles.Count > 0)
        {
            // Takes the first selected tile that belongs to a zone and marks the zone centre at
            // the default height of 1.
            var t = selectionController.SelectedTiles.FirstOrDefault(t => t != null      && t.zone!     != null);
            if (t != null && t.zone != null)
                PlaceSelectionMarker(t.zone.transform.NN("?"), t.zone.GetCenter(true));
            else if (CurrentSelectionArrow != null)
                CurrentSelectionArrow.SetActive(false);
        }
        else if (CurrentSelectionArrow != null)
        {
            CurrentSelectionArrow.SetActive(false);
        }
    }

    private void PlaceSelectionMarker([NotNull] GameObject go)
    {
        if (go == null) throw new NullReferenceException("go");
        float height = 0;
        // Objects not registered in MetaRepository get height 0, so the marker sits at their
        // origin.
        if (MetaRepository.Dict.ContainsKey(go)) height = go.GetObjectType().modelInfo.Height;
        PlaceSelectionMarker(go.transform.NN("?"), Vector3.zero, height);
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps the given local position. After resetting
    /// localScale, the inverse of lossyScale is applied so the world scale stays near 1. A parent
    /// with scale 2 gives lossyScale 2 and localScale 0.5.
    /// </summary>
    private void PlaceSelectionMarker([NotNull] Transform parent, Vector3 position, float height = 1)
    {
        if(CurrentSelectionArrow == null) throw new NullReferenceException("CurrentSelectionArrow");
        CurrentSelectionArrow.SetActive(true);
        CurrentSelectionArrow.transform.NN("?").SetParent(parent, false);
        CurrentSelectionArrow.transform.NN("?").localScale = Vector3.one;

        var lossyScale = CurrentSelectionArrow.transform.NN("?").lossyScale;
        CurrentSelectionArrow.transform.NN("?").localScale = new Vector3(1 / lossyScale.x, 1 / lossyScale.y, 1 / lossyScale.z);
        CurrentSelectionArrow.transform.NN("?").localPosition = position + Vector3.up * height;
    }

    /// <summary>
    /// Marked for injection so Zenject calls it once the fields, including signalBus, are set.
    /// </summary>
    [Inject]
    public void Initialize()
    {
        signalBus.Subscribe<Signal.SelectionChanged>(ProcessUpdate);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.SelectionChanged>(ProcessUpdate);
    }
}
