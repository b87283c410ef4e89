/*
 * Picker buildings read their crane timing, heights, prefab names, storage tile layout and
 * capacity from these settings.
 */
using JetBrains.Annotations;

[Documentation("Abstract, something that can store items.", DocumentationAttribute.EInfoType.Building)]
public class PickerInfo : BuildingInfo
{
    [Documentation("How long does a transport take? Base time in s.")]
    public float CraneTransportDurationBase = 1;

    [Documentation("How long does a transport take? Increment based on distance in s/m.")]
    public float CraneTransportDurationPerDistance;

    [Documentation("Height span for the crane.")]
    public float HeightSpan = 0.75f;
    [Documentation("Height for the crane.")]
    public float CraneHeight = 1;
    [Documentation("Height for the crane.")]
    public float CraneHeightMin = 0.45f;

    [Documentation("Name of type to use as crane.")]
    public string CranePrefab;

    [Documentation("Name of type to use as frame.")]
    public string FramePrefab;

    [Documentation("Name of type to use as hook.")]
    public string HookPrefab;

    [Documentation("Arrange stacks on pickup.")]
    public bool ArrangeOnPickup = true;

    [NotNull] [Documentation("List of storage tiles, x,y, e.g. 1,1;1,2;1,3...")]
    public string StorageTiles = "";

    [Documentation("Spawn a crane")]
    public bool SpawnCrane = true;
    
    [Documentation("High capacity (for depots).")]
    public bool HighCapacity;
}
