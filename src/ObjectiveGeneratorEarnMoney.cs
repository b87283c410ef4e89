/*
 * Builds a single EarnMoney objective whose money target rises with current money and with
 * campaign tier and progress.
 */
using JetBrains.Annotations;
using Objectives;
using UnityEngine;
using Zenject;

public class ObjectiveGeneratorEarnMoney : AbstractObjectiveGenerator
{
	[Inject] [NotNull] private ProductionTargetCalculator productionTargetCalculator;
	[Inject] [NotNull] private CampaignProgress campaignProgress;
	[Inject] [NotNull] private DiContainer diContainer;
	[Inject] [NotNull] private GlobalInfo globalInfo;

	public System.Collections.Generic.IEnumerable<AbstractObjective> Generate(string group)
	{
		// The target is current money plus 10 * 2^(tier + progress), rounded and then multiplied
		// by 10. For example, money 100, tier 2 and progress 0 give round(100 + 40) * 10 = 1400.
		var v = Mathf.RoundToInt(globalInfo.Money + 10 * Mathf.Pow(2f, campaignProgress.Tier + campaignProgress.ProgressInTier)) * 10;
		var objectivesList = new System.Collections.Generic.List<AbstractObjective>();
		var oInfo = diContainer.Instantiate<ObjectiveInfo>();
		oInfo.Target = v;
		oInfo.Type = "EarnMoney";
		oInfo.GroupID = group;
		// Both the info and the objective are created by the container so their injected fields
		// are filled before Init.
		var objective = diContainer.Instantiate<ObjEarnMoney>();
		objective.Init(oInfo);
		objectivesList.Add(objective);
		return objectivesList;
	}
}
