/*
 * Lets the player choose one of five colors for a claim zone. Each color is a button whose icon is
 * a bonfire prefab variation. Initialize stores the claim and fires ClaimColorChanged so the
 * buttons show which color is active.
 */
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;
using Zenject;

public class PlayerClaimIPC : AbstractIPC
{
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;

    [CanBeNull]
    private static PlayerClaimCC selectedClaim;

    public override void Initialize([CanBeNull] object o)
    {
        selectedClaim = o as PlayerClaimCC;
        if (selectedClaim != default)
        {
            signalBus.Fire(new Signal.ClaimColorChanged(selectedClaim));
        }
    }

    public override void UpdateUI()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("UI.SelectZoneColor"));
        var grid = uiRepo.IconGridContainer(gameObject, 1, 6);
        // Five colors, 0 to 4. Each button uses the last prefab of bonfire variation i as its
        // icon.
        for (var i = 0; i < 5; i++)
        {
            // A per-iteration copy, so each lambda keeps its own index and not the final loop
            // value.
            var _i = i;
            var recipe = objectTypeRepo.Get("bonfire").modelInfo.GetPrefabs(_i).Last() ?? throw new System.ArgumentNullException("variation");
            uiRepo.ButtonIcon(grid).
                 UIIcon(recipe.icon).
                 UITooltip("UI.AssignZoneBonfire").
                 UIActive(() => ExtGameObject.Real<PlayerClaimCC>(selectedClaim)?.color == _i, typeof(Signal.ClaimColorChanged)).
                 UIAction(() => ExtGameObject.Real<PlayerClaimCC>(selectedClaim)?.SetColor(_i));
        }
    }
}
