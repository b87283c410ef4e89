/*
 * Builds the selection info panel as a vertical stack of sub-panels. Each panel is a copy of the
 * "ui/InfoBasePanel" resource with one AbstractIPC component injected through Zenject. The copy is
 * made once per panel type, either in the Initialize coroutine or on first use, and is then cached
 * and reused. When a SelectionChanged signal arrives, OnSelect hides every shown panel and resets
 * the layout. ActivateMatchingInfoPanel then tests the selected object for each supported
 * component, and each match initialises its panel and stacks it below the previous one.
 * InfoPanelNewSelection is fired last, so the panels' UI bindings refresh only after all of them
 * have received their new target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class InfoPanelController : MonoBehaviour, IInitializable, IDisposable
{
   /// <summary>
   /// Panels shown for the current selection, in stacking order; OnSelect hides these and clears
   /// the list.
   /// </summary>
   [NotNull] private readonly List<GameObject> currentPanels = new List<GameObject>();

   [Inject]
   [NotNull]
   private DiContainer diContainer;

   [Inject]
   [NotNull]
   private SignalBus signalBus;

   /// <summary>
   /// One cached panel object per AbstractIPC type, filled by CreateNewPanel and never removed.
   /// </summary>
   [NotNull]
   private readonly Dictionary<Type, GameObject> storedPanels = new Dictionary<Type, GameObject>();

   /// <summary>
   /// Added to each panel's height to get the next panel's offset, so a negative value makes panels
   /// overlap by that much.
   /// </summary>
   public float gap = -24f;
   /// <summary>
   /// Running vertical offset for the next panel; OnSelect resets it to 0.
   /// </summary>
   private float y;
   public GameObject selectedGameObject;
   /// <summary>
   /// Set while a robot group is shown, so Update does not treat the null selectedGameObject as a
   /// lost selection.
   /// </summary>
   private bool robotGroupSelected;

   /// <summary>
   /// Clears the selection when the removed zone is the object currently shown.
   /// </summary>
   private void CheckZone([NotNull] Signal.ZoneRemoved zr)
   {
      var zcc = zr.zone;
      if (zcc != null)
      {
         if (zcc.gameObject == this.selectedGameObject)
         {
            this.OnSelect(new Signal.SelectionChanged());
         }
      }
   }

   /// <summary>
   /// Sending an empty SelectionChanged hides everything once the selected object is gone. Unity's
   /// null comparison also catches a destroyed object. While nothing is selected, this clearing
   /// repeats every frame.
   /// </summary>
   private void Update()
   {
      if (this.selectedGameObject == null && !this.robotGroupSelected)
      {
         this.OnSelect(new Signal.SelectionChanged());
      }
   }
   
   /// <summary>
   /// Shows TPanel only when the object has a TComp component, and passes that component as the
   /// panel's init object.
   /// </summary>
   private void CheckCreate<TComp, TPanel>([NotNull] GameObject go) where TComp : class where TPanel : AbstractIPC
   {
      if (go == null)
      {
         return;
      }
      
      var pstatus = go.GetComponent<TComp>();
      if (pstatus.IsNotNull())
      {
         this.GetAndActivatePanel<TPanel>(pstatus);
      }
   }

   /// <summary>
   /// Creates the panel on demand when the Initialize coroutine has not made it yet. It registers
   /// the panel in currentPanels before initialising, then places it at the current offset. For
   /// example, with y at 0, a panel 100 high and a gap of -24, the panel sits at 0 and the next one
   /// at 76.
   /// </summary>
   private void GetAndActivatePanel<TPanel>([CanBeNull] object initobject = null) where TPanel : AbstractIPC
   {
      if (!this.storedPanels.ContainsKey(typeof(TPanel)))
      {
         this.CreateNewPanel<TPanel>();
      }

      var p = this.storedPanels[typeof(TPanel)];
      if (p == null)
      {
         throw new ArgumentNullException(nameof(p));
      }

      this.currentPanels.Add(p);
      this.SetVisible(p, true);
      
      var panelcomp = p.GetComponent<TPanel>();
      if (panelcomp == null)
      {
         throw new ArgumentNullException(nameof(panelcomp));
      }
      
      panelcomp.Initialize(initobject);
      
      var rectTransform = p.GetComponent<RectTransform>();
      if (rectTransform == null)
      {
         throw new ArgumentNullException(nameof(rectTransform));
      }
      
      rectTransform.localPosition = new Vector2(0, this.y);
      y += rectTransform.sizeDelta.y + this.gap;
   }

   /// <summary>
   /// Any failure is rethrown wrapped in an exception that names the panel type. A second call for
   /// a type already cached also fails this way, because Dictionary.Add throws on a duplicate key.
   /// </summary>
   private void CreateNewPanel<TPanel>() where TPanel : AbstractIPC
   {
      try
      {
         if (this == null)
         {
            throw new NullReferenceException("this");
         }
         var p = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ui/InfoBasePanel"), this.transform);
         if (p == null)
         {
            throw new ArgumentNullException("panel");
         }

         p.name = typeof(TPanel).Name;
         // SetVisible looks up this raycaster to switch click handling, so every panel must have
         // one.
         p.AddComponent<UnityEngine.UI.GraphicRaycaster>();
         // Adds the component through the container so that its [Inject] fields are filled.
         var panelcomp = this.diContainer.InstantiateComponent<TPanel>(p);
         if (panelcomp == null)
         {
            throw new ArgumentNullException(nameof(panelcomp));
         }
         this.storedPanels.Add(typeof(TPanel), p);
         // Builds the panel's UI once, then stores it hidden until a selection needs it.
         panelcomp.UpdateUI();
         this.SetVisible(p, false);
      }
      catch (Exception e)
      {
         throw new Exception($"Error initialising panel for {typeof(TPanel)}", e);
      }
   }

   /// <summary>
   /// Pre-creates the panels in batches. Each yield return null waits one frame when the method
   /// runs as a Unity coroutine, which spreads the instantiation cost. Panel types not listed here
   /// are still created later by GetAndActivatePanel.
   /// </summary>
   [NotNull]
   public IEnumerator Initialize()
   {
      this.CreateNewPanel<PlayerClaimIPC>();
      this.CreateNewPanel<HarbourIPC>();
      this.CreateNewPanel<GenericIPC>();
      this.CreateNewPanel<HouseIPC>();

      yield return null;
      
      this.CreateNewPanel<ActorIPC>();
      this.CreateNewPanel<ColorZoneAssignmentIPC>();
      
      yield return null;
      
      this.CreateNewPanel<ShipIPC>();
      this.CreateNewPanel<PriorityIPC>();
      this.CreateNewPanel<CargoShipIPC>();
      this.CreateNewPanel<TrainIPC>();
      this.CreateNewPanel<UpgradeableBuildingIPC>();
      
      yield return null;
      
      this.CreateNewPanel<CarriageIPC>();
      this.CreateNewPanel<TrainFactoryIPC>();
      this.CreateNewPanel<CancellableIPC>();
      this.CreateNewPanel<LogisticsClientIPC>();
      
      yield return null;

      this.CreateNewPanel<TypeFilterIPC>();
      this.CreateNewPanel<ProductionStatusIPC>();
      this.CreateNewPanel<TrainStationIPC>();
      this.CreateNewPanel<TradeCaravanIPC>();
      this.CreateNewPanel<CombatRobotIPC>();
      this.CreateNewPanel<VeinIPC>();
      
      yield return null;

      this.CreateNewPanel<ProductionSelectorIPC>();
      this.CreateNewPanel<ConstructionStatusIPC>();
      this.CreateNewPanel<MineableIPC>();
      this.CreateNewPanel<DisableableBuildingIPC>();
      
      yield return null;

      this.CreateNewPanel<EnemyClaimIPC>();
      this.CreateNewPanel<PetIPC>();
      this.CreateNewPanel<ItemIPC>();
      this.CreateNewPanel<RobotIPC>();
      
      yield return null;

      this.CreateNewPanel<FarmProductionSelectorIPC>();
      this.CreateNewPanel<PastureIPC>();
      this.CreateNewPanel<DomesticAnimalIPC>();
      this.CreateNewPanel<PickerConveyorLogisticsToggleIPC>();
      this.CreateNewPanel<PastureAnimalIPC>();
      this.CreateNewPanel<NameIPC>();

      yield return null;
      
      this.CreateNewPanel<PlantIPC>();
      this.CreateNewPanel<ToolAndTaskAndWorkshopPriorityIPC>();
   }

   /// <summary>
   /// Hides a panel by scaling it to zero instead of deactivating it. Turning off the raycaster
   /// stops a hidden panel from taking clicks.
   /// </summary>
   private void SetVisible([NotNull] GameObject go, bool v)
   {
      if (go == null)
      {
         return;
      }
      
      go.GetComponentNotNull<UnityEngine.UI.GraphicRaycaster>().SetEnabled(in v);
      
      var rt = go.GetComponent<RectTransform>();
      if (rt == null)
      {
         throw new ArgumentNullException("rectTransform");
      }
      
      rt.localScale = v ? new Vector3(1, 1, 1) : new Vector3(0, 0, 0);
   }

   /// <summary>
   /// Any call first hides and forgets every shown panel. A signal with no robots and no
   /// gameObject, as sent by Update and CheckZone, therefore just clears the info panel.
   /// </summary>
   private void OnSelect([NotNull] Signal.SelectionChanged sc)
   {
      foreach (var p in this.currentPanels)
      {
         if (p != null)
         {
            this.SetVisible(p, false);
         }
      }
      
      this.selectedGameObject = null;
      this.robotGroupSelected = false;
      this.currentPanels.Clear();
      this.y = 0;
      // A non-empty robot group takes precedence over a single object and shows only the combat
      // robot panel, with the robot collection as its init object.
      if (sc.robots != null && sc.robots.Any())
      {
         this.robotGroupSelected = true;
         this.GetAndActivatePanel<CombatRobotIPC>(sc.robots);
         return;
      }

      if (sc.gameObject != null)
      {
         this.ActivateMatchingInfoPanel(sc.gameObject);
      }
   }

   /// <summary>
   /// The panels stack in the order of the checks below, because each activation advances the y
   /// offset.
   /// </summary>
   private void ActivateMatchingInfoPanel([NotNull] GameObject go)
   {
      // Selecting a train wagon shows its train's locomotive instead, when the wagon belongs to a
      // train.
      if (go.HasComponent<TrainWagonCC>())
      {
         var wagonCC = go.GetComponent<TrainWagonCC>();
         var train = wagonCC?.train;
         if (train != null)
         {
            go = train.locomotive.gameObject;
         }
      }

      this.selectedGameObject = go;
      this.CheckCreate<PlayerClaimCC, PlayerClaimIPC>(go);
      this.CheckCreate<EnemyClaimCC,EnemyClaimIPC>(go);
      this.CheckCreate<UpgradeableBuildingCC, UpgradeableBuildingIPC>(go);
      this.CheckCreate<HarbourCC, HarbourIPC>(go);
      this.CheckCreate<HouseCC, HouseIPC>(go);
      this.CheckCreate<PastureAnimalCC, PastureAnimalIPC>(go);
      this.CheckCreate<DomesticAnimalCC, DomesticAnimalIPC>(go);
      this.CheckCreate<LocomotiveCC, TrainIPC>(go);
      this.CheckCreate<CarriageCC, CarriageIPC>(go);
      this.CheckCreate<ShipCC, ShipIPC>(go);
      this.CheckCreate<CargoShipCC, CargoShipIPC>(go);
      this.CheckCreate<TrainFactoryCC, TrainFactoryIPC>(go);

      var actor = go.GetComponent<ActorCC>();
      // Only player-faction actors get the colour-zone panel. Robots among them skip the tool,
      // task and workshop priority panel.
      if (actor != null && actor.faction == Faction.Player)
      {
         GetAndActivatePanel<ColorZoneAssignmentIPC>(go.GetComponent<ActorCC>());
         if (!go.HasComponent<RobotCC>())
         {
            GetAndActivatePanel<ToolAndTaskAndWorkshopPriorityIPC>(go.GetComponent<ActorCC>());
         }
      }

      if (go.CanBeMined())
      {
         this.GetAndActivatePanel<MineableIPC>(go);
      }
      
      this.CheckCreate<IProductionSelection, ProductionSelectorIPC>(go);
      this.CheckCreate<ActorCC, ActorIPC>(go);
      
      this.CheckCreate<ITypeFilterOwner, TypeFilterIPC>(go);
      this.CheckCreate<ICancelableByUI, CancellableIPC>(go);
      if (go.HasMeta() && go.GetObjectType().IsItem)
      {
         this.GetAndActivatePanel<ItemIPC>(go);
      }
      
      this.CheckCreate<PetCC, PetIPC>(go);
      this.CheckCreate<RobotCC, RobotIPC>(go);
      this.CheckCreate<IDisableableBuilding, DisableableBuildingIPC>(go);
      this.CheckCreate<IProductionStatus, ProductionStatusIPC>(go);
      this.CheckCreate<IConveyorStatus, ConveyorStatusIPC>(go);
      this.CheckCreate<IFarmProductionSelection, FarmProductionSelectorIPC>(go);
      this.CheckCreate<PastureZoneCC, PastureIPC>(go);

      this.CheckCreate<ILogisticsClient, LogisticsClientIPC>(go);
      this.CheckCreate<TradeCaravanCC, TradeCaravanIPC>(go);

      this.CheckCreate<ConstructionJobCC, ConstructionStatusIPC>(go);
      
      var picker = go.GetComponent<IPicker>();
      if (picker != null && picker.CanUseConveyorLogisticsMode())
      {
         this.CheckCreate<IPicker, PickerConveyorLogisticsToggleIPC>(go);
      }

      this.CheckCreate<PlantCC, PlantIPC>(go);
      this.CheckCreate<VeinCC, VeinIPC>(go);
      this.CheckCreate<TrainStationCC, TrainStationIPC>(go);
      this.CheckCreate<IPriorityOwner, PriorityIPC>(go);
      // Every object with meta data gets the generic panel.
      if (go.HasMeta())
      {
         this.GetAndActivatePanel<GenericIPC>(go);
      }
      this.CheckCreate<INameOwner, NameIPC>(go);

      // Fired after all matching panels are initialised, so their bindings on
      // InfoPanelNewSelection read the new targets.
      signalBus.Fire<Signal.InfoPanelNewSelection>();
   }

   void IInitializable.Initialize()
   {
      this.signalBus.Subscribe<Signal.SelectionChanged>(this.OnSelect);
      this.signalBus.Subscribe<Signal.ZoneRemoved>(this.CheckZone);
   }
   
   /// <summary>
   /// TryUnsubscribe does not fail when a subscription is absent, so Dispose is harmless even if
   /// IInitializable.Initialize never ran.
   /// </summary>
   public void Dispose()
   {
      this.signalBus.TryUnsubscribe<Signal.SelectionChanged>(this.OnSelect);
      this.signalBus.TryUnsubscribe<Signal.ZoneRemoved>(this.CheckZone);
   }
}
