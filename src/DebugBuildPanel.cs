/*
 * Reuses BuildPanel's categories, search and buttons for debug building. types() lists the types
 * flagged for this panel, or every type while alt is held, still respecting demo availability.
 * Every type counts as buildable, and clicks switch input to DoDebugBuild.
 */
using System.Linq;
using System.Collections.Generic;
using Zenject;
using JetBrains.Annotations;

/// <summary>
/// For building all kinds of debug stuff, like eg spawners.
/// </summary>
public class DebugBuildPanel : BuildPanel
{
    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject, NotNull]
    private InputUtil inputUtil;

    /// <summary>
    /// Skips UserCanBuild, so types without recipes can appear.
    /// </summary>
    public override IEnumerable<ObjectType> types()
    {
        return objectTypeRepo.All.Where((ot) => (inputUtil.alt() || ot.ShowInDebugBuildPanel) && (!DemoState.DEMO || ot.AvailableInDemo)).OrderBy((t) => t.localizedName);
    }

    public override bool Buildable(ObjectType type)
    {
        return true;
    }

    public override void CreateBuildDo(ObjectType _type)
    {
        if (inputManager != null)
        {
            inputManager.SetAction<DoDebugBuild>().SetType(_type);
        }
    }
}
