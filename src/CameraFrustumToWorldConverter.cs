/*
 * Turns the mouse position and the screen center into world positions by raycasting onto a
 * horizontal plane at height 0.1, and picks objects under the mouse with physics raycasts.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, scene: 63)]
public class CameraFrustumToWorldConverter
{
	[Inject]
	private Camera camera;

	private const float CursorAdaptRate = 0.5f;

	[NotNull]
	private readonly RaycastHit[] hits = new RaycastHit[20];

	private Plane plane = new Plane(Vector3.up, Vector3.up * 0.1f);

	public void ConvertMouseToPlaneposition(ref Vector3 cursorpos, [CanBeNull] ref Tile hovertile)
	{
		Ray ray = camera.ScreenPointToRay(UnityEngine.Input.mousePosition);
		float num;
		if (plane.Raycast(ray, out num))
		{
			// Each call moves the cursor halfway toward the hit point: from x=0 toward 4 it
			// becomes 2, then 3. If the ray misses the plane, cursorpos keeps its old value.
			cursorpos = Vector3.Lerp(cursorpos, ray.GetPoint(num), CursorAdaptRate);
		}

		// Any exception from the tile lookup is swallowed, and hovertile keeps its previous value.
		try
		{
			hovertile = TileManager.Get(cursorpos.x, cursorpos.z);
		}
		catch
		{ }
	}

	public void ConvertMouseToScreenCenter(ref Vector3 screencenterposition)
	{
		Ray ray = camera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f));
		float num;
		if (plane.Raycast(ray, out num))
		{
			screencenterposition = ray.GetPoint(num);
		}
	}

	public void CheckForHitObjects(int clickcount, [CanBeNull] ref GameObject hoverobject, [CanBeNull] out GameObject firsthoverobject)
	{
		firsthoverobject = null;
		hoverobject = null;
		// At most 20 hits within 100 units are kept in the reused buffer; any further hits are
		// dropped.
		var cnt = Physics.RaycastNonAlloc(camera.ScreenPointToRay(UnityEngine.Input.mousePosition), hits, 100f);
		if (cnt > 0)
		{
			// The hits come back unsorted, so the closest one is chosen by squared distance to the
			// camera.
			firsthoverobject = hits.Take(cnt).OrderBy(h => h.point.Dist2(camera.SafePosition())).FirstOrDefault().collider.NN("collider").gameObject;
			if (firsthoverobject.HasMeta() && firsthoverobject.GetObjectType().mountainInfo != null)
			{
				hoverobject = firsthoverobject;
			}
			else
			{
				// Otherwise clickcount cycles through the raw hit order so repeated clicks pick
				// successive objects: with 3 hits, clickcount 4 selects hits[1].
				hoverobject = cnt > 0 ? hits[clickcount % cnt].collider.NN("collider").gameObject : null;
			}
		}

		if (firsthoverobject != null && firsthoverobject.name.StartsWith("BuildableOverlay"))
		{
			firsthoverobject = null;
		}

		if (hoverobject != null && hoverobject.name.StartsWith("BuildableOverlay"))
		{
			hoverobject = null;
		}
	}
}
