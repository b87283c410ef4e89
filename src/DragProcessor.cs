/*
 * Tracks a mouse drag with a small state machine that Process advances once per frame. In NONE it
 * stores the start positions in static fields and sets a 1x1 hover rect at the rounded corrected
 * cursor. It then enters DRAG_CAMERA if the drag button is held, otherwise DRAG_SELECT if the left
 * button is held. DRAG_CAMERA pans the camera by the offset from the start point, and DRAG_SELECT
 * grows a tile-aligned rectangle from the start point to the cursor. Each mode finishes its work
 * for the frame and goes back to NONE once its button is released.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;


[Bind(Bind.From.New, Bind.As.Single)]
public class DragProcessor
{
	private enum EDragMode
	{
		NONE,
		DRAG_CAMERA,
		DRAG_SELECT,
	}

	/// <summary>
	/// World distance the cursor must move from the start before panning begins.
	/// </summary>
	private const float MinimumDragDistance = 0.75f;

	private EDragMode mode;

	/// <summary>
	/// Static, so the start point is shared by every instance and can be read from outside.
	/// </summary>
	public static Vector3 startdragpos;

	public static Vector3 startCorrectedDragpos;

	public bool cameradraggingInProgress;

	[Inject]
	private CameraController cameraController;

	[Inject]
	private CameraFrustumToWorldConverter frustumToWorldConverter;

	[Inject]
	private InputUtil inputUtil;

	[Inject]
	private ZoneBuildingSizePreview zonePreview;

	[Inject(Optional = true)]
	private InputManager inputManager;

	public void Process(ref Vector3 cursorpos, Vector3 correctedCursorPos, ref Rect hoverRect, [CanBeNull] ref Tile hovertile)
	{
		switch (this.mode)
		{
			case EDragMode.NONE:
				{
					DragProcessor.startdragpos = cursorpos;
					DragProcessor.startCorrectedDragpos = correctedCursorPos;

					this.cameradraggingInProgress = false;

					hoverRect = new Rect(ExtGeometry.XZ(ExtGeometry.Round(DragProcessor.startCorrectedDragpos)), new Vector2(1f, 1f));
					if (inputUtil.dragmod())
					{
						this.mode = EDragMode.DRAG_CAMERA;
						return;
					}
					if (inputUtil.selmod())
					{
						this.mode = EDragMode.DRAG_SELECT;
						return;
					}

					break;
				}
			case EDragMode.DRAG_CAMERA:
				{
					this.processDragCamera(ref cursorpos, ref hoverRect, ref hovertile);
					break;
				}
			case EDragMode.DRAG_SELECT:
				{
					this.processDragSelect(correctedCursorPos, cursorpos, ref hoverRect);
					break;
				}
		}
	}

	private bool DragAreaForbidden()
	{
		if (inputManager != null && inputManager.currentAction != null)
		{
			if (inputManager.currentAction is DoBuild doBuild)
			{
				return !doBuild.MultiBuild();
			}
		}

		return false;
	}

	private void processDragSelect(UnityEngine.Vector3 correctedCursorPos, UnityEngine.Vector3 cursorpos, ref UnityEngine.Rect hoverRect)
	{
		var dragAreaForbidden = DragAreaForbidden();

		// A build action that does not allow multi-build restarts the drag at the cursor every
		// frame, so the rectangle never grows past the cursor's cell.
		if (dragAreaForbidden)
		{
			DragProcessor.startdragpos = cursorpos;
			DragProcessor.startCorrectedDragpos = correctedCursorPos;
		}

		float num;
		float num2;
		float num3;
		float num4;

		if (useCorrectedPosition)
		{
			// Floor of the minimum and ceiling of the maximum give the cells the drag touches:
			// with start x=1.2 and cursor x=3.7, num=floor(1.7)=1 and num2=ceil(4.2)=5, so the
			// width is 4.
			num = Mathf.Floor(Mathf.Min(DragProcessor.startCorrectedDragpos.x, correctedCursorPos.x) + 0.5f);
			num2 = Mathf.Ceil(Mathf.Max(DragProcessor.startCorrectedDragpos.x, correctedCursorPos.x) + 0.5f);
			num3 = Mathf.Floor(Mathf.Min(DragProcessor.startCorrectedDragpos.z, correctedCursorPos.z) + 0.5f);
			num4 = Mathf.Ceil(Mathf.Max(DragProcessor.startCorrectedDragpos.z, correctedCursorPos.z) + 0.5f);
		}
		else
		{
			num = Mathf.Floor(Mathf.Min(DragProcessor.startdragpos.x, cursorpos.x) + 0.5f);
			num2 = Mathf.Ceil(Mathf.Max(DragProcessor.startdragpos.x, cursorpos.x) + 0.5f);
			num3 = Mathf.Floor(Mathf.Min(DragProcessor.startdragpos.z, cursorpos.z) + 0.5f);
			num4 = Mathf.Ceil(Mathf.Max(DragProcessor.startdragpos.z, cursorpos.z) + 0.5f);
		}

		this.width = (int)(num2 - num);
		this.height = (int)(num4 - num3);
		hoverRect = new Rect(num, num3, (float)this.width, (float)this.height);

		this.currentHoverRect = hoverRect;

		// The mode is left only after this frame's rectangle is stored, so currentHoverRect keeps
		// the final selection.
		if (!inputUtil.selmod())
		{
			this.mode = EDragMode.NONE;
		}

		if (UpdateText)
		{
			// The size text is shown only while the left button is held and is cleared otherwise.
			zonePreview.text = UnityEngine.Input.GetMouseButton(0) ? $"{width}x{height}" : "";
		}
	}

	private void processDragCamera(ref Vector3 cursorpos, ref Rect hoverRect, [CanBeNull] ref Tile hovertile)
	{
		var cursorPosLocalBackup = cursorpos;

		var dragdir = DragProcessor.startdragpos - cursorpos;
		// Panning starts once the drag passes 0.75 units and then continues even below that
		// distance until the button is released; NONE resets the flag.
		if (dragdir.magnitude > MinimumDragDistance || this.cameradraggingInProgress)
		{
			this.cameradraggingInProgress = true;

			cameraController.Drag(dragdir);

			// The cursor is projected again after the camera moves. Moving startdragpos by the
			// same amount keeps dragdir measured in the updated view.
			frustumToWorldConverter.ConvertMouseToPlaneposition(ref cursorpos, ref hovertile);

			// Refreshes MouseController's shared screen-center position after the pan.
			frustumToWorldConverter.ConvertMouseToScreenCenter(ref MouseController.screencenterposition);

			var dirWithEdgeDetection = (cursorpos - cursorPosLocalBackup);

			startdragpos += dirWithEdgeDetection;
		}

		hoverRect = new Rect(ExtGeometry.XZ(ExtGeometry.Round(cursorpos)), new Vector2(1f, 1f));
		if (!inputUtil.dragmod())
		{
			this.mode = EDragMode.NONE;
		}
	}

	/// <summary>
	/// True only in DRAG_SELECT once the cursor has moved more than 0.5 units or entered another
	/// rounded x or z cell. For example, start x=0.4 and cursor x=0.6 are only 0.2 apart but round
	/// to 0 and 1.
	/// </summary>
	public bool IsSelecting(Vector3 cursorpos)
	{
		if (this.mode != EDragMode.DRAG_SELECT) return false;

		if ((startdragpos - cursorpos).sqrMagnitude > (0.5f * 0.5f))
		{
			return true;
		}

		if (Mathf.RoundToInt(startdragpos.x) != Mathf.RoundToInt(cursorpos.x))
		{
			return true;
		}

		if (Mathf.RoundToInt(startdragpos.z) != Mathf.RoundToInt(cursorpos.z))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Lets a caller turn off the size text written to the zone preview.
	/// </summary>
	public bool UpdateText = true;

	public bool useCorrectedPosition;

	public int width;

	public int height;

	public Rect currentHoverRect;
}
