/*
 * Runtime state of one objective group: its info, its active and complete flags, and its
 * objectives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Objectives;

[Serializable]
public class ObjectiveGroup
{
    [NotNull]
    public readonly ObjectiveGroupInfo info;

    public bool active;

    public bool complete;

    [NotNull]
    public readonly List<AbstractObjective> objectives = new List<AbstractObjective>();
    
    public ObjectiveGroup([NotNull] ObjectiveGroupInfo info)
    {
        if (info == null)
            throw new ArgumentNullException(nameof(info));
        this.info = info;
    }

    public static bool IsNotActive([NotNull] ObjectiveGroup og) => !og.active;

    /// <summary>
    /// Done only when every objective is non-null and reports Done; an empty list counts as done.
    /// </summary>
    public bool QueryDone() => objectives.All(og => og != null && og.Done());
}
