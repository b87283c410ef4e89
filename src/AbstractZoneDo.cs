/*
 * Base for zone tools that show tile validity on the buildable overlay and switch on the zone size
 * preview while active. Subclasses supply a yes/no check, a colour function, both, or neither.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class AbstractZoneDo : AbstractDo {
    [NotNull] [Inject] protected ZoneManager zoneManager;
    [NotNull] [Inject] protected DioramaCapturer dioramaCapturer;

    [CanBeNull]
    public virtual System.Func<Tile, bool> TileValidBool() {
        return null;
    }

    [CanBeNull]
    public virtual System.Func<Tile, Color> TileValidColor() {
        return null;
    }



    public override void Activate() {
        var boolvalidator = TileValidBool();
        var colorValidator = TileValidColor();
        if (buildableOverlay != null) {
            if (boolvalidator != null) {
                // When a subclass supplies both validators, this call runs first and the colour
                // call below runs after it.
                buildableOverlay.Activate(boolvalidator,_=>false);
            }

            if (colorValidator != null) {
                buildableOverlay.Activate(colorValidator);
            }
        }
        sizePreview.SetEnabled(true);
    }

    public override void Deactivate() {
        if (buildableOverlay != null) {
            buildableOverlay.Deactivate();
        }

        // Activate and Deactivate switch the size preview as a pair.
        sizePreview.SetEnabled(false);
    }
}
