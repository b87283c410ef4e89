/*
 * Configures a harbour building: the controller type it creates, the ship docking point relative
 * to the building, and how many tiles are set aside for export.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Cargo port behavior.", DocumentationAttribute.EInfoType.Building)]
public class HarbourInfo : PickerInfo {
    public override Type InstantiationType => typeof(HarbourCC);

    [Documentation("Relative coordinate where the ship docks.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 DockingPoint; // offset from cp

    [Documentation("Tiles for export.", DocumentationAttribute.EInfoType.Unspecified)]
    public int ExportTiles = 8;
}
