/*
 * On map restart, tags crash reports and restores money to its map-start value; a start value of
 * -1 leaves money as it is.
 */
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class MapRestarter
{
    [Inject, NotNull] private GlobalInfo globalInfo;

    public void Process()
    {
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("RestartedMap", "yes");
        if (globalInfo.MoneyOnMapStart != -1)
        {
            globalInfo.Money = globalInfo.MoneyOnMapStart;
        }
    }
}
