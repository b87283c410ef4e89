/*
 * Shows one label with the selected pet's owner, recomputed on each new selection. PetInfo returns
 * null when there is no pet or no owner, and prints "?" when the owner's given name is null.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PetIPC : AbstractIPC
{
    [CanBeNull]
    public PetCC pet;

    public override void Initialize([CanBeNull] object o)
    {
        pet = o as PetCC;
    }

    [CanBeNull]
    private string PetInfo()
    {
        if (pet == default) return default;
        var owner = pet.owner;
        if (owner == default) return default;
        return localization.Get("UI.Pet.Owner") + ": " + (owner.Meta().givenname ?? "?");
    }

    public override void UpdateUI()
    {
        {
            uiRepo.Label(gameObject).UIText(PetInfo, typeof(Signal.InfoPanelNewSelection));
        }
    }
}
