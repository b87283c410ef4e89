using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// A named frame sequence for AnimationCC: step i shows model frame steps[i % steps.Count].
/// </summary>
public class StepAnimation
{
    [NotNull] public readonly List<int> steps;

    /// <summary>
    /// Starts only on a global step that is a multiple of the length, so objects run in phase.
    /// </summary>
    public readonly bool syncToBeat;

    public StepAnimation([NotNull] IEnumerable<int> steps, bool syncToBeat = false)
    {
        this.steps = new List<int>(steps);
        this.syncToBeat = syncToBeat;
    }

    public int GetFrame(int step) => steps.Count == 0 ? 0 : steps[(step % steps.Count + steps.Count) % steps.Count];
}
