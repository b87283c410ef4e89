/*
 * Draws immediate-mode health bars above units. UpdateList, run by the injected manager, caches
 * the hitpoint components whose transform is on screen and whose tile is visible, and OnGUI draws
 * from that cache on each GUI pass. Cached robots get a bar that is brighter when selected, while
 * actors get one only when they are in the enemy faction.
 */
using System;
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, 63, false, scene = 1, bindLazy = false)]
public class HealthBarUI : MonoBehaviour
{
    [Inject, NotNull] private List<HitpointCC> hitpoints;
    [InjectOptional, CanBeNull] private SelectionController selectionController;

    [Inject]
    private void Init([NotNull] EverySecondSecondManager esm)
    {
        esm.Register(UpdateList, gameObject, "Update Health Bar visible list");
    }

    void UpdateList()
    {
        // The list is rebuilt in place; a hitpoint component without a tile is treated as hidden.
        visible.Clear();
        visible.AddRange(hitpoints.Where(h => h != null && h.transform != null && 
                                              h.transform.IsVisible() && (h.GetTile()?.visible ?? false)));
    }

    [NotNull] private readonly List<HitpointCC> visible = new List<HitpointCC>();
    /// <summary>
    /// Sizes are in screen pixels, and the background extends by border on each side, so a full box
    /// measures 36 by 11.
    /// </summary>
    const float border = 3.0f;
    const float width = 30.0f;
    const float height = 5.0f;

    private void OnGUI()
    {
        if (this != null)
        {
        foreach (HitpointCC h in visible)
        {
            if (h == null || h.transform == null) continue;

            if (h.robot != null)
            {
                // A robot counts as selected through either the selected robots list or the single
                // selected object; without a SelectionController nothing shows as selected.
                bool s = selectionController != null &&
                         (selectionController.SelectedRobots.Contains(h.robot) ||
                          selectionController.SelectedObject == h.robot.gameObject);
                DrawHitpointBar(h, (s ? new Color(.1f, .1f, .1f) : new Color(0, 0, 0, 0.5f)), (s ? Color.green : new Color(0,.75f,0,.5f)));
            }
            else if (h.actor != null)
            {
                if (h.actor.faction == Faction.Enemy)
                    DrawHitpointBar(h, new Color(0, 0, 0, 0.5f), new Color(1, 0, 0, 0.5f));
            }
        }
        }
    }

    private void DrawHitpointBar([NotNull] HitpointCC hitpointCc, Color colorbg, Color colorfg)
    {
        if (Camera.main != null && hitpointCc.transform != null)
        {
            // The bar is anchored one unit above the object. WorldToScreenPoint measures y from
            // the bottom while GUI rects measure from the top, which is why the rects below use
            // Screen.height minus y.
            Vector2 pos = Camera.main.WorldToScreenPoint(hitpointCc.transform.position + Vector3.up * 1);
            GUIStyle style = new GUIStyle();
            style.normal.background = Texture2D.whiteTexture;

            Rect outer = Rect.MinMaxRect(pos.x - border - width / 2, Screen.height - (pos.y - border - height / 2.0f), pos.x + border + width / 2, Screen.height - (pos.y + border + height / 2.0f));
            GUI.color = colorbg;
            GUI.Box(outer, "", style);

            // The yellow box shows recently lost health behind the foreground bar and shrinks as
            // HitpointCC's Update lowers oldhitpoints.
            if (hitpointCc.oldhitpoints > hitpointCc.hitpoints)
            {
                Rect oldhp = Rect.MinMaxRect(pos.x - width / 2, Screen.height - (pos.y - height / 2.0f), pos.x - width / 2 + width * hitpointCc.OldHealth, Screen.height - (pos.y + height / 2.0f));
                GUI.color = Color.yellow;
                GUI.Box(oldhp, "", style);
            }

            // Foreground length scales with Health; for example, Health 0.5 fills 15 of the 30
            // pixels from the left edge.
            Rect hp = Rect.MinMaxRect(pos.x - width / 2, Screen.height - (pos.y - height / 2.0f), pos.x - width / 2 + width * hitpointCc.Health, Screen.height - (pos.y + height / 2.0f));
            GUI.color = colorfg;
            GUI.Box(hp, "", style);
        }
    }
}
