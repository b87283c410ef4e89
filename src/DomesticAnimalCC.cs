/*
 * Marks an actor as a recruitable domestic animal; the marker component removes itself once the
 * animal belongs to the player, either through ExecuteRecruitment or when Start or deserialization
 * finds the player faction in the object's meta.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation(DocumentationAttribute.EInfoType.Actor, "Domestic animal (can do jobs like your colonists).")]
public class DomesticAnimalInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(DomesticAnimalCC);
}

[Serializable]
public class DomesticAnimalCC : WorldObjectController<DomesticAnimalInfo>
{
	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
	}

	public void ExecuteRecruitment()
	{
		ActorCC actor = GetComponent<ActorCC>();
		if (actor == null)
		{
			throw new NullReferenceException("actor");
		}

		if (actor.faction == Faction.Player)
		{
			throw new Exception("Already of player faction.");
		}

		// Only non-player actors can be recruited; the faction changes before the marker is
		// removed.
		actor.SetFaction(Faction.Player);
		Destroy(this);
	}

	void Start()
	{
		Check();
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		Check();
	}

	void Check()
	{
		if (gameObject.HasMeta())
		{
			if (gameObject.Meta().faction == Faction.Player)
			{
				Destroy(this);
			}
		}
	}
}
