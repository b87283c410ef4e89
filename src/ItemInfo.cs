using System;
using JetBrains.Annotations;

/// <summary>
/// An item: how it stacks on a tile, what it is worth as food or drink, and trade settings.
/// Stack distances and heights are in voxels (12 to a tile).
/// </summary>
[Serializable]
[Documentation("An item that can be carried, stored and traded.", DocumentationAttribute.EInfoType.Items)]
public class ItemInfo : ComponentInfo
{
    [Documentation("Items per tile.", DocumentationAttribute.EInfoType.Unspecified)]
    public int StackCount = 1;

    /// <summary>
    /// One of Cross, Beside, Pair, EndlessStack, Pyramid (ObjectPositionManager); empty places
    /// every item at the tile centre.
    /// </summary>
    [NotNull]
    [Documentation("Stacking pattern (Cross, Beside, Pair, EndlessStack, Pyramid).", DocumentationAttribute.EInfoType.Unspecified)]
    public string StackType = "";

    [Documentation("Horizontal distance between stacked items, in voxels.", DocumentationAttribute.EInfoType.Unspecified)]
    public float StackDist = 6;

    [Documentation("Height of one stack layer, in voxels.", DocumentationAttribute.EInfoType.Unspecified)]
    public float StackHeight = 6;

    [Documentation("Weight (0.75 or less is light, 1.5 or more heavy); carriers slow down by 1/(1+weight).", DocumentationAttribute.EInfoType.Unspecified)]
    public float Weight = 1;

    [Documentation("Is food.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsFood;

    [Documentation("Is a drink.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsDrink;

    [Documentation("Is water (for watering plants).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsWater;

    [Documentation("Saturation in percent that eating or drinking it can reach.", DocumentationAttribute.EInfoType.Unspecified)]
    public float FoodValue = 100;

    [Documentation("How many of it the colony ship carries at the start.", DocumentationAttribute.EInfoType.Unspecified)]
    public int DefaultCargo;

    [Documentation("Stock the colony aims to keep (0 = none).", DocumentationAttribute.EInfoType.Unspecified)]
    public int ProductionTargetAmount;

    [Documentation("Fixed price (-1 = computed from tier and ingredients).", DocumentationAttribute.EInfoType.Unspecified)]
    public int OverridePrice = -1;

    [Documentation("Always importable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideImportTrue;

    [Documentation("Never importable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideImportFalse;

    [Documentation("Always exportable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideExportTrue;

    [Documentation("Never exportable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideExportFalse;

    /// <summary>
    /// Items per tile in a high-capacity depot: patterns that stack without limit take twice as
    /// many, the fixed patterns (Pair, Pyramid, none) the same.
    /// </summary>
    public int HighStackCountCalc => StackType == "EndlessStack" || StackType == "Beside" || StackType == "Cross" ? StackCount * 2 : StackCount;
}
