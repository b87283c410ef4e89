using System;

/// <summary>
/// The side an actor or building belongs to.
/// </summary>
[Serializable]
public enum Faction
{
    Player, // the player
    Enemy, // neutral enemy faction (enemy npcs, bandits, etc.)
    Neutral // neutral NON-enemy faction that does not spawn directly against the player (animals, native humans etc.)
}
