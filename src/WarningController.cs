/*
 * Drives a status label for food, drinks or housing, chosen by mode. On injection it registers
 * Check with the every-second manager, and if the parent has a ToolTipShower it gives that the
 * tooltip builder for the mode. Each Check reads the current value, records it in a history of up
 * to 60 entries when showchange is set, and writes the value plus its change into the label. The
 * colour switches to colorCritical while the value divided by the player's non-animal population
 * is below lowRatio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using Zenject;

public class WarningController : MonoBehaviour {
    public enum WarningMode {
        Food,
        Drink,
        Housing
    }

    public WarningMode mode;
    
    public float lowRatio = 1f;
    public bool showchange = true;

	TextMeshProUGUI textMeshProUGUI;

	/// <summary>
	/// Oldest value first; Check keeps at most 60 entries and only appends while showchange is
	/// true.
	/// </summary>
	[NotNull] readonly List<int> history = new List<int>();

	public Color colorNormal = new Color(1.000f, 0.600f, 0.600f);
	public Color colorCritical = new Color(1.000f, 0.600f, 0.600f);

	[Inject] [NotNull] List<HouseCC> houseCollection;
	[Inject] [NotNull] List<ActorCC> actors;
	[Inject] [NotNull] ObjectTypeRepo objectTypeRepo;
	[Inject] [NotNull] FactionUtil factionUtil;
	[Inject] [NotNull] InventoryTracker inventoryTracker;
	[Inject] [NotNull] Localization localization;
	[Inject] [NotNull] EverySecondManager everySecondManager;

	/// <summary>
	/// Zenject calls this after field injection, so the injected lists and services are ready here.
	/// Without a parent or a ToolTipShower on it, the label still updates but gets no tooltip.
	/// </summary>
	[Inject]
	void Init()
	{
		textMeshProUGUI = GetComponent<TextMeshProUGUI>();
		everySecondManager.Register(Check, gameObject, "WarningController.Check");

        if (this == null) {
            throw new NullReferenceException( "this" );
        }

        if( transform == null || transform.parent == null ) {
            return;
        }

        ToolTipShower tts = transform.parent.GetComponent<ToolTipShower>();

        if( tts == null ) {
            return;
        }

        switch( mode ) {
            case WarningMode.Housing:
                tts.Init( HousingToolTip, null, default( Vector3 ), default( Vector2 ), default( Vector2 ) );
                break;
            case WarningMode.Drink:
                tts.Init( DrinkToolTip, null, default( Vector3 ), default( Vector2 ), default( Vector2 ) );
                break;
            case WarningMode.Food:
                tts.Init( FoodToolTip, null, default( Vector3 ), default( Vector2 ), default( Vector2 ) );
                break;
        }
	}

    /// <summary>
    /// Builds a colonist section and an animal section. Each starts with the count of player actors
    /// of that kind, followed by one line per visible house type that allows them. Capacity sums
    /// HousingCapacity over enabled player houses of that type, while occupants also count disabled
    /// ones. For example, an enabled house of capacity 4 with 3 inhabitants plus a disabled one
    /// with 2 gives 5/4.
    /// </summary>
    ToolTipInfo HousingToolTip() {
        string name          = localization.Get( "UI.House" );
        List<string> content = new List<string>();
        content.Add( localization.Get( "UI.House.Desc" ) );

        string string_for_colonists = localization.Get( "UI.House.ForColonists" ) + " " +
                                      actors.Count( a => a != null && a.type.Colonist && a.faction == Faction.Player ) + "\n";

        foreach( ObjectType type in objectTypeRepo.All.Where( t => t.houseInfo != null && t.houseInfo.AllowColonists && !t.baseInfo.InvisibleToUser ) ) {
            int capacity = houseCollection.Where( e     => e != null && e.objectType == type && e.enabled && e.GetTile()?.faction == Faction.Player ).Sum( e => e.type.HousingCapacity );
            int current  = houseCollection.Where( e     => e != null && e.objectType == type && e.GetTile()?.faction == Faction.Player ).Sum( e => e.inhabitants.Count );
            string toadd = $" #{type.name}# {type.localizedName}: {current}/{capacity}\n";

            string_for_colonists += toadd;
        }

        // TrimEnd drops the newline after the last line.
        content.Add( string_for_colonists.TrimEnd() );

        string string_for_animals = localization.Get( "UI.House.ForAnimals" ) + " " +
                                    actors.Count( a => a != null && a.type.Animal && a.faction == Faction.Player ) + "\n";

        foreach( ObjectType type in objectTypeRepo.All.Where( t => t.houseInfo != null && t.houseInfo.AllowAnimals && !t.baseInfo.InvisibleToUser ) ) {
            int capacity = houseCollection.Where( e => e != null && e.objectType == type && e.enabled && e.GetTile()?.faction == Faction.Player ).Sum( e => e.type.HousingCapacity );
            int current  = houseCollection.Where( e => e != null && e.objectType == type && e.GetTile()?.faction == Faction.Player ).Sum( e => e.inhabitants.Count );
            string toadd = $" #{type.name}# {type.localizedName}: {current}/{capacity}\n";

            string_for_animals += toadd;
        }

        content.Add( string_for_animals.TrimEnd() );
        return new ToolTipInfo( name, content.ToArray() );
    }

    ToolTipInfo DrinkToolTip() {
        string name          = localization.Get( "UI.Drink" );
        List<string> content = new List<string>();
        content.Add( localization.Get( "UI.Drink.Desc" ) );
        string str = "";

        // Lists every drink item type with its current amount from the inventory tracker; with no
        // drink types the section is an empty string.
        foreach( ObjectType type in objectTypeRepo.All.Where( t => t.itemInfo != null && t.itemInfo.IsDrink ) ) {
            int current  = inventoryTracker.GetCurrentAmount( type );
            string toadd = $" #{type.name}# {type.localizedName}: {current}\n";

            str += toadd;
        }

        content.Add( str.TrimEnd() );
        return new ToolTipInfo( name, content.ToArray() );
    }

    ToolTipInfo FoodToolTip() {
        string name          = localization.Get( "UI.Food" );
        List<string> content = new List<string>();
        content.Add( localization.Get( "UI.Food.Desc" ) );
        string str = "";

        // Same layout as the drink list, filtered on food items.
        foreach( ObjectType type in objectTypeRepo.All.Where( t => t.itemInfo != null && t.itemInfo.IsFood ) ) {
            int current  = inventoryTracker.GetCurrentAmount( type );
            string toadd = $" #{type.name}# {type.localizedName}: {current}\n";

            str += toadd;
        }

        content.Add( str.TrimEnd() );
        return new ToolTipInfo( name, content.ToArray() );
    }

    int GetCurrentValue()
	{
		switch(mode)
		{
			case WarningMode.Food:
				return inventoryTracker.Food;
			case WarningMode.Drink:
				return inventoryTracker.Drinks;
			case WarningMode.Housing:
				// Housing sums capacity over all enabled houses in the collection, without the
				// player-faction filter the tooltip applies.
				return houseCollection.Where( e => e != null && e.enabled ).Select(hc => hc.type.HousingCapacity).Sum();
			default:
				return 0;
		}
	}

	/// <summary>
	/// Divides the current value by the number of non-null, non-animal player-faction entities.
	/// With no such entities the float division yields Infinity or NaN, and both compare false
	/// against lowRatio, so the colour stays normal.
	/// </summary>
	float FulfillmentRatio
	{
		get
		{
			float current = GetCurrentValue();
			float max = factionUtil.All(Faction.Player).Where(e => e != null).Count(a => !a.type.Animal);
			return current / max;
		}
	}

	Color TextColor()
	{
		if(FulfillmentRatio < lowRatio)
		{
			return colorCritical;
		}
		return colorNormal;
	}

	int Change() {
        // Zero until 60 samples exist. Because Check appends the new value and trims before
        // formatting, history[0] is the sample from 59 checks earlier; 40 then and 35 now gives
        // -5.
        return history.Count < 60 ? 0 : GetCurrentValue() - history[0];
    }

	string ChangeString() {
        int change = Change();
        if( change < 0 ) {
            // The minus sign comes from the number itself, so -5 becomes " (-5)".
            return " (" + change + ")";
        }

        if( change > 0 ) {
            return " (+" + change + ")";
        }

        // With showchange off no samples are added, so unless 60 were gathered earlier the change
        // stays 0 and no suffix is shown.
        return showchange ? " (+0)" : "";
    }

	void Check()
	{
		int current = GetCurrentValue();
		if(showchange)
		{
			history.Add(current);
		}
		// Dropping the oldest entry keeps the window at 60 samples, the count Change waits for.
		if(history.Count > 60)
		{
			history.RemoveAt(0);
		}
		if(textMeshProUGUI != null)
		{
			textMeshProUGUI.color = TextColor();
			textMeshProUGUI.NN("?").text = current + ChangeString();
		}
	}
}
