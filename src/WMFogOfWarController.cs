/*
 * Clears the volumetric fog of war, then opens a circle around each visible island, or around
 * every island when reveal is true. It throws if the scene has no WorldMapGenerator or
 * VolumetricFog.
 */
using System;
using System.Linq;
using UnityEngine;
using VolumetricFogAndMist;

public class WMFogOfWarController : MonoBehaviour
{
    public void Initialise(bool reveal = false)
    {
        var worldMapGenerator = FindObjectOfType<WorldMapGenerator>();
        if (worldMapGenerator == null)
        {
            throw new ArgumentNullException("worldMapGenerator");
        }

        var wm = worldMapGenerator.GetWorldMap() ??
                 throw new ArgumentNullException("wm");
        var vf = FindObjectOfType<VolumetricFog>();
        if (vf == null)
        {
            throw new NullReferenceException("vf");
        }

        vf.ResetFogOfWar();
        foreach (var i in wm.islands.Where(i => wm.Visible(i) || reveal))
        {
            // Converts map coordinates to fog coordinates; for example, an island at (2, 1) maps
            // to (2·8−9, 1·7−3.5) = (7, 3.5). Alpha 0 clears a radius of 3.5 there.
            var px = i.position.x * 8.0f - 4.0f - 5;
            var py = i.position.y * 7.0f - 3.5f;
            vf.SetFogOfWarAlpha(new Vector3(px, 0, py), 3.5f, 0);
        }
    }
}
