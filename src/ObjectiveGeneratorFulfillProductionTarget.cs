/*
 * Creates up to three Have objectives from the current tier's production targets, chosen at random
 * among targets with a positive value. Each target is scaled by progress in the tier and added on
 * top of what the ship already carries, so the player has to gain new goods to complete it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Objectives;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public class ObjectiveGeneratorFulfillProductionTarget : AbstractObjectiveGenerator
{
	[Inject] [NotNull] private ProductionTargetCalculator productionTargetCalculator;
	[Inject] [NotNull] private CampaignProgress campaignProgress;
	[Inject] [NotNull] private DiContainer diContainer;
	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

	public System.Collections.Generic.IEnumerable<AbstractObjective> Generate(string group)
	{
		// Ordering by Random.value shuffles the targets before Take(3). Fewer than three positive
		// targets yield fewer objectives.
		var targets = productionTargetCalculator.GetTargetsForTier(campaignProgress.Tier).Where(t => t.Value > 0).OrderBy(r => Random.value).Take(3);
		// mod is 0.5 when there is no progress in the tier and grows with that progress.
		var mod = 0.5f + campaignProgress.ProgressInTier;
		var objectivesList = new System.Collections.Generic.List<AbstractObjective>();
		foreach (var target in targets)
		{
			var oInfo = diContainer.Instantiate<ObjectiveInfo>();
			if (target.Key == null) throw new NullReferenceException(nameof(target.Key));
			oInfo.ObjectType = target.Key.name;
			oInfo.GroupID = group;
			var have = 0;
			if (ShipCC.instance != null) have = ShipCC.instance.cargoHold.Count(objectTypeRepo.Get(oInfo.ObjectType));
			// The target is rounded to a multiple of 5. Value 20, mod 0.5 and have 7 give round(17
			// / 5) * 5 = 15.
			oInfo.Target = Mathf.RoundToInt((target.Value * mod + have) / 5f) * 5;
			oInfo.Type = "Have";
			var objective = diContainer.Instantiate<ObjHave>();
			objective.Init(oInfo);
			objectivesList.Add(objective);
		}

		return objectivesList;
	}
}
