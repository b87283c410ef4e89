/// <summary>
/// Status of a conveyor for its info panel (ConveyorStatusIPC); the counterpart of
/// IProductionStatus for workshops.
/// </summary>
public interface IConveyorStatus
{
    /// <summary>
    /// Whether the conveyor has a problem, and the localization key that explains it.
    /// </summary>
    (bool HasWarning, string WarningKey) Warning();
}
