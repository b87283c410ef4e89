/// <summary>
/// Global flag, written by GameSpeedController, recording whether the application has focus.
/// </summary>
public static class FocusState
{
    public static bool Active = true;
}
