using UnityEngine;

/// <summary>
/// A target for warning flags: whether to warn, why, and where to place the flag.
/// </summary>
public interface IWarningFlagTarget
{
    /// <summary>
    /// Used to determine of warning should be shown.
    /// </summary>
    (bool warning, string reasonKey) Warning();

    Vector3 WarningFlagPosition();
}
