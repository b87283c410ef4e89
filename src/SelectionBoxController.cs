/*
 * Draws a rectangular outline under the mouse from four corner objects and four edge bars that all
 * use the material field. It is shown only while UI is active and an input action is current,
 * rechecked at Start and on each UIActionChanged or ToggleUIVisibility signal. Each frame it
 * centers on the hovered rectangle and sizes the outline to it or, for a single-placement build
 * action, to the building's footprint, then tints the material highlighted or invalid.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class SelectionBoxController : MonoBehaviour, IInitializable, IDisposable
{
	public Material material;
	[NotNull]
	public GameObject mm;
	[NotNull]
	public GameObject mp;
	[NotNull]
	public GameObject pp;
	[NotNull]
	public GameObject pm;
	[NotNull]
	public GameObject barz1;
	[NotNull]
	public GameObject barz2;
	[NotNull]
	public GameObject barx1;
	[NotNull]
	public GameObject barx2;
	/// <summary>
	/// Gap between the box edge and each corner object, in the same units as the rectangle size.
	/// </summary>
	public float diff = 0.5f;

	[Inject] [NotNull] private MouseController mouseController;
	[Inject] [NotNull] private InputManager inputManager;
	[Inject] [NotNull] private UIRepo uiRepo;
	[Inject] [NotNull] private SignalBus signalBus;

	[InjectOptional] private BuildUtil buildUtil;

	private void Start()
	{
		// Every child renderer of the corner and bar objects gets the material field, which
		// SetColor later tints.
		foreach (var go in new[] {pp, mm, mp, pm, barx1, barx2, barz1, barz2}) foreach (Transform child in go.transform.NN("go.transform")) child.GetComponentNotNull<MeshRenderer>().material = material;
		CheckVisibility();
	}

	private void CheckVisibility()
	{
		if (this == null) throw new NullReferenceException("this");
		if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
		gameObject.SetActive(InputManager.UIActive && inputManager.currentAction != null);
	}

	private void Update()
	{
		if (this == null) throw new NullReferenceException("this");
		if (transform == null) throw new NullReferenceException(nameof(transform));
		// The hover rectangle's position plus half its size, minus 0.5, gives the center; position
		// (2,3) with size (2,2) puts the box at x 2.5, z 3.5, since the rectangle's y maps to
		// world Z.
		transform.localPosition = new Vector3(mouseController.hoverRect.position.x + mouseController.hoverRect.size.x / 2 - 0.5f, 0, mouseController.hoverRect.position.y + mouseController.hoverRect.size.y / 2 - 0.5f);
		var si = mouseController.hoverRect.size;
		var color = uiRepo.colorHighlighted;

		if (inputManager.currentAction is DoBuild doBuild && doBuild.type != null && !doBuild.MultiBuild() && buildUtil != null)
		{
			// Footprint is Size by Size unless SizeWidth is set; then rotations 0 and 180 keep
			// Size along x, others swap, so Size 3, SizeWidth 2 at rotation 90 gives (2,3).
			si = Vector3.one * doBuild.type.baseInfo.Size;
			if (doBuild.type.baseInfo.SizeWidth != 0)
				if (doBuild.rotation == 0 || doBuild.rotation == 180)
					si = new Vector3(doBuild.type.baseInfo.Size, doBuild.type.baseInfo.SizeWidth, 0);
				else
					si = new Vector3(doBuild.type.baseInfo.SizeWidth, doBuild.type.baseInfo.Size, 0);

			// For a build action the position comes from buildUtil and replaces the hover-rect
			// centering done above.
			transform.localPosition = buildUtil.ToActualPosition(MouseController.cursorpos, Quaternion.Euler(0, doBuild.rotation, 0), doBuild.type);

			// The invalid color is chosen only when the build action rejects the hovered
			// rectangle; otherwise the highlighted color stays.
			if (!doBuild.CanBuild(mouseController.hoverRect)) color = uiRepo.ColorInvalid;
		}

		SetColor(color);


		if (mm == null) throw new NullReferenceException(nameof(mm));
		if (mp == null) throw new NullReferenceException(nameof(mp));
		if (pm == null) throw new NullReferenceException(nameof(pm));
		if (pp == null) throw new NullReferenceException(nameof(pp));
		// Corners sit diff beyond each edge: with si (2,2) and diff 0.5, mm is placed at (-1.5, 0,
		// -1.5) and pp at (1.5, 0, 1.5).
		mm.transform.NN("?").localPosition = new Vector3(-si.x / 2 - diff, 0, -si.y / 2 - diff);
		mp.transform.NN("?").localPosition = new Vector3(-si.x / 2 - diff, 0, si.y / 2 + diff);
		pp.transform.NN("?").localPosition = new Vector3(si.x / 2 + diff, 0, si.y / 2 + diff);
		pm.transform.NN("?").localPosition = new Vector3(si.x / 2 + diff, 0, -si.y / 2 - diff);

		// Bars are stretched to the edge length and placed at half the size, so for si (2,2) barx1
		// spans length 2 at x -1.
		barx1.transform.NN("?").localScale = new Vector3(1, 1, si.y);
		barx1.transform.NN("?").localPosition = new Vector3(-si.x / 2, 0, 0);
		barx2.transform.NN("?").localScale = new Vector3(1, 1, si.y);
		barx2.transform.NN("?").localPosition = new Vector3(si.x / 2, 0, 0);

		barz1.transform.NN("?").localScale = new Vector3(si.x, 1, 1);
		barz1.transform.NN("?").localPosition = new Vector3(0, 0, -si.y / 2);
		barz2.transform.NN("?").localScale = new Vector3(si.x, 1, 1);
		barz2.transform.NN("?").localPosition = new Vector3(0, 0, si.y / 2);
	}

	private void SetColor(Color color)
	{
		if (material == null) throw new NullReferenceException(nameof(material));
		material.color = color;
	}


	/// <summary>
	/// Marked Inject so the signal subscriptions are made as soon as injection runs.
	/// </summary>
	[Inject]
	public void Initialize()
	{
		signalBus.Subscribe<Signal.UIActionChanged>(CheckVisibility);
		signalBus.Subscribe<Signal.ToggleUIVisibility>(CheckVisibility);
	}

	/// <summary>
	/// TryUnsubscribe does not throw when a subscription is absent, so Dispose can run even if
	/// Initialize never did.
	/// </summary>
	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.UIActionChanged>(CheckVisibility);
		signalBus.TryUnsubscribe<Signal.ToggleUIVisibility>(CheckVisibility);
	}
}
