/*
 * Build tool for laying conveyor belts. It looks up the straight conveyor type once at injection
 * and lets the base builder place parts wherever CanBuild allows.
 */
using System.Linq;
using BuildTools;
using JetBrains.Annotations;
using Zenject;

/// <summary>
///     Förderbänder verlegen.
/// </summary>
public class DoConvBuildStart : AbstractDoBuilderStart<DoConvBuildExecute, ConvPart, ConvNode>
{
    [NotNull] private ObjectType convType;

    [Inject]
    private void Init()
    {
        // An [Inject] method runs after field injection, so objectTypeRepo is already set here.
        this.convType = this.objectTypeRepo.Get("ConveyorBeltStraight");
    }

    public override string HintText()
    {
        return this.localization.Get("UI.Conv.Hint");
    }


    /// <inheritdoc />
    protected override bool CanBuild(Tile posrot)
    {
        // A tile also counts as buildable when it already holds a conveyor belt, so new belts can
        // start from or join existing ones.
        return this.buildabilityChecker.CanBuild(this.convType, posrot, this.rotation) ||
               posrot.stuffOnTile.Any(s =>
                   s.GetComponent<ConveyorBeltCC>());
    }
}
