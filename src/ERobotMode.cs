/// <summary>
/// Four robot modes, numbered 0 to 3 from OFF to OVERCLOCKED.
/// </summary>
public enum ERobotMode
{
    OFF,
    ECO,
    NORMAL,
    OVERCLOCKED
}
