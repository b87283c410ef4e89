/*
 * Draws animated arrow overlays for the current selection by taking arrow objects from a pool and
 * stretching each one between two world positions. Update fires an ArrowUpdateRequest when the
 * overlay toggle button is pressed or released. Initialize subscribes ProcessUpdate to that
 * signal, and Dispose unsubscribes it. Each update despawns every arrow from the previous pass
 * and, if the selection qualifies, builds a new set. IArrowCreator components on the selected
 * object draw their own arrows through CreateArrow or ArrowSettlerToObject, and trains, carriages,
 * logistics links and stockpile links are drawn here. An arrow added to an owner's arrow list is
 * recorded in correspondingArrowOwners so that clearing can take it out of that list again.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, scene: 1)]
public class ArrowManager : MonoBehaviour, System.IDisposable, IInitializable
{
	/// <summary>
	/// Sideways offset that SetupArrow applies to both ends, to the right of the a-to-b direction,
	/// so an A-to-B arrow and a B-to-A arrow land on opposite sides instead of overlapping.
	/// </summary>
	private static readonly float ARROW_DIST = 0.175f;

	[NotNull]
	[Inject]
	private readonly ArrowManager.ArrowPool pool;

	public class ArrowPool : MemoryPool<GameObject>
	{
	}

	[NotNull]
	[Inject]
	private readonly System.Collections.Generic.List<IInputStockpiles> iinputStockpiles;

	[NotNull]
	[Inject]
	private readonly System.Collections.Generic.List<IOutputStockpiles> ioutputStockpiles;

	[NotNull]
	[Inject]
	private readonly System.Collections.Generic.List<ILogisticsClient> ilogisticsClients;

	[NotNull]
	[Inject]
	private readonly System.Collections.Generic.List<LocomotiveCC> locomotives;

	[NotNull]
	[Inject]
	private readonly System.Collections.Generic.List<CarriageCC> carriages;

	/// <summary>
	/// Every arrow CreateArrow has spawned since the last ClearArrows, which returns all of them to
	/// the pool.
	/// </summary>
	[NotNull]
	private readonly System.Collections.Generic.List<GameObject> arrows = new System.Collections.Generic.List<GameObject>();

	[NotNull]
	[Inject]
	private readonly SelectionController selectionController;

	[NotNull]
	[Inject]
	private readonly SignalBus signalBus;

	/// <summary>
	/// Only the current-target arrow in ArrowsForCarryThing and arrows from ArrowSettlerToObject
	/// get an entry here; other arrows are only in the arrows list.
	/// </summary>
	[NotNull]
	private readonly System.Collections.Generic.Dictionary<GameObject, IArrowListOwner> correspondingArrowOwners = new System.Collections.Generic.Dictionary<GameObject, IArrowListOwner>();

	/// <summary>
	/// When no TerrainInfo is injected, each color property below falls back to the default field
	/// declared just above it.
	/// </summary>
	[CanBeNull]
	[Inject(Optional = true)]
	private TerrainInfo terrainInfo;

	private readonly UnityEngine.Color cSettlerActiveTask = new UnityEngine.Color(0, 1, 0);

	public UnityEngine.Color CSettlerActiveTask
	{
		get
		{
			if (terrainInfo == null)
				return cSettlerActiveTask;

			return terrainInfo.ColorSettlerActiveTask;
		}
	}

	private readonly UnityEngine.Color cStockpileConnectionOut = new UnityEngine.Color(0.85f, 0.53f, 0f);

	public UnityEngine.Color CStockpileConnectionOut
	{
		get
		{
			if (terrainInfo == null)
				return cStockpileConnectionOut;

			return terrainInfo.ColorStockpileConnectionOut;
		}
	}

	private readonly UnityEngine.Color cStockpileConnectionIn = new UnityEngine.Color(0.81f, 0.85f, 0);

	public UnityEngine.Color CStockpileConnectionIn
	{
		get
		{
			if (terrainInfo == null)
				return cStockpileConnectionIn;

			return terrainInfo.ColorStockpileConnectionIn;
		}
	}

	private readonly UnityEngine.Color cLogisticsConnection = new UnityEngine.Color(0.2f, 0.65f, 0.85f);

	private UnityEngine.Color CLogisticsConnection
	{
		get
		{
			if (terrainInfo == null)
				return cLogisticsConnection;

			return terrainInfo.ColorLogisticsConnection;
		}
	}

	/// <summary>
	/// Clearing always comes first, so a rebuild never stacks onto old arrows; when ShowArrows is
	/// false the overlay is simply left empty.
	/// </summary>
	private void ProcessUpdate()
	{
		ClearArrows();

		if (ShowArrows())
			CreateArrows();
	}

	void Update()
	{
		// Both press and release trigger a rebuild, because CreateArrows reads GetButton as
		// showAll: holding the button draws every link, and releasing it redraws only the links
		// that touch the selection.
		var toggleButtonDown = UnityEngine.Input.GetButtonDown("ToggleArrowOverlay");
		var toggleButtonUp = UnityEngine.Input.GetButtonUp("ToggleArrowOverlay");
		if (toggleButtonDown || toggleButtonUp)
		{
			signalBus.Fire<Signal.ArrowUpdateRequest>();
		}
	}

	private void ClearArrows()
	{
		foreach (var arrow in ExtCollections.NotNull(arrows))
		{
			// Arrows with an owner are first taken out of that owner's arrow list so the owner
			// holds no renderer that has gone back to the pool.
			if (correspondingArrowOwners.ContainsKey(arrow))
			{
				var arrowOwner = correspondingArrowOwners[arrow];
				if (arrowOwner != null)
				{
					arrowOwner.GetArrowList().Remove(arrow.GetComponent<ArrowRenderer>());
				}

				correspondingArrowOwners.Remove(arrow);
			}

			arrow.SetActive(false);
			pool.Despawn(arrow);
		}

		// The list is cleared after the loop, because removing items while the foreach runs would
		// throw.
		arrows.Clear();
	}

	/// <summary>
	/// True when the selected object carries any of the listed components, or when the first
	/// selected tile belongs to a zone.
	/// </summary>
	private bool ShowArrows()
	{
		var go = selectionController.SelectedObject;
		if (go != null)
		{
			if (go.GetComponent<IArrowCreator>() != null)
				return true;

			if (go.GetComponent<IOutputStockpiles>() != null)
				return true;

			if (go.GetComponent<IInputStockpiles>() != null)
				return true;

			if (go.GetComponent<ILogisticsClient>() != null)
				return true;

			if (go.GetComponent<CarriageCC>() != null)
				return true;

			if (go.GetComponent<LocomotiveCC>() != null)
				return true;
		}

		var tile = ExtCollections.NotNull(selectionController.SelectedTiles).FirstOrDefault();
		if (tile?.zone != null)
			return true;

		return false;
	}

	private void CreateArrows()
	{
		var go = selectionController.SelectedObject;
		if (go != null)
		{
			// Each IArrowCreator draws its own arrows by calling back into this manager, which
			// adds them to arrows so the next clear removes them.
			var arrowCreators = go.GetComponents<IArrowCreator>();
			if (arrowCreators != null)
			{
				foreach (var arrowCreator in arrowCreators)
				{
					arrowCreator.OnCreateArrows(this);
				}
			}
		}

		if (go != null)
		{
			// With a locomotive selected, arrows are drawn for every locomotive's train, in full
			// color only for the selected one; with a carriage selected, for every carriage; with
			// anything else, for logistics and stockpile links.
			if (go.HasComponent<LocomotiveCC>())
			{
				foreach (var locomotive in locomotives)
				{
					if (locomotive == null)
						continue;

					var m_transform = locomotive.transform;
					if (m_transform == null)
						continue;

					// The train, not the locomotive, owns the schedule, so locomotives without a
					// train are skipped.
					if (locomotive.train == null)
						continue;

					ArrowsForCarryThing(locomotive.train, locomotive.gameObject == go);
				}
			}
			else if (go.HasComponent<CarriageCC>())
			{
				foreach (var carriage in carriages)
				{
					if (carriage == null)
						continue;

					var m_transform = carriage.transform;
					if (m_transform == null)
						continue;

					ArrowsForCarryThing(carriage, carriage.gameObject == go);
				}
			}
			else
			{
				// While the toggle button is held, links unrelated to the selection are drawn too,
				// in a dimmed color.
				var showAll = UnityEngine.Input.GetButton("ToggleArrowOverlay");

				foreach (var ilc in ilogisticsClients)
				{
					ArrowsToLogisticsClients(ilc, showAll);
				}

				foreach (var toStockpiles in ioutputStockpiles)
				{
					ArrowsToOutputStockpiles(toStockpiles, showAll);
				}

				foreach (var isp in iinputStockpiles)
				{
					ArrowsFromInputStockpiles(isp, showAll);
				}
			}
		}
	}

	/// <summary>
	/// Requires the owner to be both a MetaWorldObjectController and an IArrowListOwner, and
	/// otherwise draws nothing. It draws one arrow from the owner to its current target and
	/// registers it in the owner's list, then a closed loop through the schedule stops.
	/// </summary>
	private void ArrowsForCarryThing<T>([NotNull] IScheduleOwner<T> train, bool current) where T : MetaWorldObjectController
	{
		// The owner that is not the selected one gets the green passed through Darker(0.75) and
		// Transparenter(0.5).
		var lowTransparentGreen = current ? CSettlerActiveTask : CSettlerActiveTask.Darker(0.75f).Transparenter(1f - 0.5f);

		var t = train as MetaWorldObjectController;
		if (t == null)
			return;

		var c = train as IArrowListOwner;
		if (c == null)
			return;

		if (train.GetSchedule().Any())
		{
			var target = train.GetCurrentTarget();
			if (target != null)
			{
				// Both ends are raised half a unit above the owner's position and the target
				// center.
				var arrowGo = CreateArrow(t.transform, t.SafePosition() + UnityEngine.Vector3.up * 0.5f, target.GetCenter() + UnityEngine.Vector3.up * 0.5f, lowTransparentGreen);
				c.GetArrowList().Add(arrowGo.GetComponent<ArrowRenderer>());

				correspondingArrowOwners.Add(arrowGo, c);
			}
		}

		// The modulo closes the loop: with stops A, B, C the arrows are A to B, B to C and C to A.
		// At least two stops are required, since a single stop would point to itself.
		if (train.GetSchedule().Count >= 2)
		{
			for (int i = 0; i < train.GetSchedule().Count; i++)
			{
				var a = train.GetSchedule().ElementAt(i);
				var b = train.GetSchedule().ElementAt((i + 1) % train.GetSchedule().Count);
				if (a == null || b == null)
					continue;

				CreateArrow(t.transform, a.GetCenter() + UnityEngine.Vector3.up * 0.5f, b.GetCenter() + UnityEngine.Vector3.up * 0.5f, lowTransparentGreen);
			}
		}
	}

	/// <summary>
	/// Draws one arrow per logistics target, parented to the client's transform, in full color when
	/// the client or the target is the selected object and otherwise only when showAll is set.
	/// </summary>
	private void ArrowsToLogisticsClients([NotNull] ILogisticsClient c, bool showAll)
	{
		if (c == null)
			throw new System.NullReferenceException("c");

		foreach (var to in ExtCollections.NotNull(c.GetLogisticsTargets()))
		{
			var isTarget = c.GetTransform()?.gameObject == selectionController.SelectedObject ||
				to.GetTransform()?.gameObject == selectionController.SelectedObject;

			if (isTarget || showAll)
				CreateArrow(c.GetTransform(), c.GetCenter() + UnityEngine.Vector3.up * 0.5f, to.GetCenter() + UnityEngine.Vector3.up * 0.5f, isTarget ? CLogisticsConnection : CLogisticsConnection.Darker(0.75f).Transparenter(1f - 0.5f));
		}
	}

	/// <summary>
	/// Stockpiles that are null or have no tiles are filtered out. Each arrow runs from the source
	/// stockpile center to the consumer center with no vertical offset and is parented to the
	/// source.
	/// </summary>
	private void ArrowsFromInputStockpiles([NotNull] IInputStockpiles to, bool showAll)
	{
		if (to == null)
			throw new System.NullReferenceException("to");

		foreach (var from in to.InputStockpiles.Where(s => s != null && s.GetTiles().Any()))
		{
			var isTarget = to.GetTransform()?.gameObject == selectionController.SelectedObject ||
				from.GetTransform()?.gameObject == selectionController.SelectedObject;

			if (from == null)
				throw new System.NullReferenceException("from");

			// A source without a transform is skipped because CreateArrow needs a parent.
			var fromTransform = from.GetTransform();
			if (fromTransform == null)
				continue;

			if (isTarget || showAll)
				CreateArrow(fromTransform, from.GetCenter(), to.GetCenter(), isTarget ? CStockpileConnectionIn : CStockpileConnectionIn.Darker(0.75f).Transparenter(1f - 0.25f));
		}
	}

	/// <summary>
	/// Mirrors ArrowsFromInputStockpiles: each arrow runs from the producer center to the output
	/// stockpile center and is parented to the stockpile.
	/// </summary>
	private void ArrowsToOutputStockpiles([NotNull] IOutputStockpiles from, bool showAll)
	{
		foreach (var to in from.OutputStockpiles.Where(s => s != null && s.GetTiles().Any()))
		{
			if (to == null)
				throw new System.NullReferenceException("to");

			var toTransform = to.GetTransform();
			if (toTransform == null)
				continue;

			var isTarget = toTransform.gameObject == selectionController.SelectedObject ||
				from.GetTransform()?.gameObject == selectionController.SelectedObject;

			if (isTarget || showAll)
				CreateArrow(toTransform, from.GetCenter(), to.GetCenter(), isTarget ? CStockpileConnectionOut : CStockpileConnectionOut.Darker(0.75f).Transparenter(1f - 0.5f));
		}
	}

	/// <summary>
	/// Public entry point for arrow creators. The arrow starts one unit above the actor, is
	/// parented to this manager rather than to the actor, and is registered with the actor so
	/// ClearArrows detaches it.
	/// </summary>
	public void ArrowSettlerToObject([NotNull] ActorCC ac, UnityEngine.Vector3 end, UnityEngine.Color color)
	{
		if (ac == null)
			throw new System.NullReferenceException("ac");

		var gameObjectTransform = ac.transform;
		if (gameObjectTransform == null)
			throw new System.ArgumentNullException("gameObjectTransform");

		var arrowGo = CreateArrow(this.transform, gameObjectTransform.position + UnityEngine.Vector3.up, end, color);
		ac.GetArrowList().Add(arrowGo.GetComponent<ArrowRenderer>());
		correspondingArrowOwners.Add(arrowGo, ac);
	}

	[NotNull]
	public GameObject CreateArrow([CanBeNull] UnityEngine.Transform parent, UnityEngine.Vector3 a, UnityEngine.Vector3 b, UnityEngine.Color color)
	{
		GameObject arrowgo = null;

		if (pool == null)
			throw new System.NullReferenceException("pool");

		// Keeps spawning until the pool yields an object that Unity's equality check does not
		// report as null or destroyed.
		while (arrowgo == null || arrowgo.transform == null)
		{
			arrowgo = pool.Spawn();
		}

		if (parent == null)
			throw new System.NullReferenceException("parent");

		if (parent.gameObject == null)
			throw new System.NullReferenceException("parent.gameObject");

		arrowgo.SetParent(parent.gameObject);
		arrows.Add(arrowgo);

		var direction = UnityEngine.Quaternion.LookRotation(b - a, UnityEngine.Vector3.up);

		SetupArrow(a, b, color, arrowgo, direction);

		return arrowgo;
	}

	/// <summary>
	/// For example, with a at the origin and b at (0,0,5), the rotation faces +z, so right is +x
	/// and the ends become (0.175,0,0) and (0.175,0,5). The renderer is reset first, then given the
	/// color and a speed of 0.3, activated, and only then has its segments updated.
	/// </summary>
	private static void SetupArrow(UnityEngine.Vector3 a, UnityEngine.Vector3 b, UnityEngine.Color color, [NotNull] GameObject arrowgo, UnityEngine.Quaternion direction)
	{
		if (arrowgo == null)
			throw new System.ArgumentNullException("arrowgo");

		var ar = arrowgo.GetComponent<ArrowRenderer>();
		ar.Reset();
		ar.SetPositions(a + direction * UnityEngine.Vector3.right * ARROW_DIST, b + direction * UnityEngine.Vector3.right * ARROW_DIST);
		ar.color = color;
		ar.speed = 0.3f;
		arrowgo.SetActive(true);

		ar.UpdateSegments();
	}

    public void Initialize()
    {
		// Without this subscription no ArrowUpdateRequest reaches ProcessUpdate and arrows are
		// never drawn or cleared.
		signalBus.Subscribe<Signal.ArrowUpdateRequest>(ProcessUpdate);
    }

    public void Dispose()
    {
		// TryUnsubscribe does not throw when the handler is no longer subscribed.
		signalBus.TryUnsubscribe<Signal.ArrowUpdateRequest>(ProcessUpdate);
    }
}
