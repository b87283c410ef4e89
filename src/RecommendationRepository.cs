using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

using UnityEngine;

using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class RecommendationRepository : List<RecommendationInfo>
{
	[Inject]
	[NotNull]
	private LazyInject<ObjectTypeRepo> objectTypeRepo;

	[InjectOptional] [CanBeNull]
	private LazyInject<ProductionResolver> productionResolver;

	/// <summary>
	/// Recommendations sit in the object types, like their workshop recipes.
	/// </summary>
	[Inject]
	private void Init() => AddRange(objectTypeRepo.Value.NN("otr.value").All.SelectMany(ot => ot.CIs<RecommendationInfo>()));

	private bool Valid([NotNull] RecommendationInfo ri)
	{
		// Valid only if at least one item is listed and every listed item resolves to a type that is shown to the user.
		return Util.ParseRecipeString(ri.Items).Select(objectTypeRepo.Value.NN("otr.value").Get).DefaultIfEmpty().All(t => t != null && !t.baseInfo.InvisibleToUser);
	}

	private int MaxTier([NotNull] RecommendationInfo ri)
	{
		// Throws if Items parses to nothing, because Max has no elements to work on.
		return Util.ParseRecipeString(ri.Items).Select(objectTypeRepo.Value.NN("otr.value").Get).Max(t => t.baseInfo.Tier);
	}

	private int Priority([NotNull] RecommendationInfo ri) => ri.Priority;
	private int Reward([NotNull] RecommendationInfo ri) => ri.Reward;

	private int RequiredToProduce([NotNull] RecommendationInfo ri)
	{
		// Adds up the production requirements of every listed item, depth 3 counting workshops;
		// this is 0 when no resolver is bound.
		return Util.ParseRecipeString(ri.Items).Select(objectTypeRepo.Value.NN("otr.value").Get).Sum(t =>
			productionResolver == null || productionResolver.Value == null
				? 0
				: productionResolver.Value.NN("pr.value").RequiredToProduceInclWorkshop(t, new List<ObjectType>(), 3));
	}


	[NotNull]
	public IEnumerable<RecommendationInfo> Sorted(int maxTier)
	{
		// ReSharper disable once PossibleNullReferenceException
		return this.Where(r => r != null && Valid(r) && MaxTier(r) <= maxTier).OrderBy(MaxTier)
			.ThenBy(Priority)
			.ThenBy(Reward)
			.ThenBy(RequiredToProduce);
	}
}
