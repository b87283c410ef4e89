/*
 * Debug mode flag that converts implicitly to bool. It is true only when the player settings
 * enable debug and the demo flag is off.
 */
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class DebugModeState
{
    private bool Active => this.playerSettings.Debug && !DemoState.DEMO;

    [Inject] [NotNull] private PlayerSettings playerSettings;

    public static implicit operator bool([NotNull] DebugModeState d)
    {
        return d.Active;
    }
}
