/*
 * Static hook that takes a generator name and an integer time value.
 */
using JetBrains.Annotations;

public static class JobGenerationTimeTracker
{
    public static void Track([NotNull] string generatorName, int time)
    {
    }
}
