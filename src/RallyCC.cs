/// <summary>
/// Has no behaviour of its own; everything comes from BuildingCC&lt;RallyInfo&gt;.
/// </summary>
public class RallyCC : BuildingCC<RallyInfo> {
}
