/*
 * Builds random caravan recipes from the repository's item types. Each recipe pairs an exportable
 * offer type with an importable receive type. It prefers items of exactly the requested tier and
 * falls back to any tier up to it, then sets the amount from the ratio of their prices. GetRecipes
 * excludes the offer and receive types already picked for earlier recipes in the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class TradeCaravanRecipeGenerator {

	private const float OutputMultiplier = 1.25f;

	[Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject, NotNull] private ItemInfoTool itemInfoTool;

	[NotNull]
	public List<TradeCaravanRecipe> GetRecipes(int count = 5, int tier = 1) {
		var ret = new List<TradeCaravanRecipe>();
		for (int i = 0; i < count; i++) {
			try {
				// Types used so far in the batch are passed as exclusions, so later recipes pick
				// other types.
				var nextRecipe = GetRecipe(ret.Where(e => e != null).Select(e => e.offer).Concat(ret.Where(e => e != null).Select(e => e.receive)), tier);
				ret.Add(nextRecipe);
			} catch (Exception e) {
				Debug.LogError(e);
			}
		}
		return ret;
	}
	[NotNull]
	public TradeCaravanRecipe GetRecipe([CanBeNull] IEnumerable<ObjectType> ExcludeTypes = null, int tier = 1) {
		if (ExcludeTypes == null) ExcludeTypes = new List<ObjectType>();

		var ret = new TradeCaravanRecipe();

		var atTierTypes =
			from item in objectTypeRepo.ItemTypes.Except(ExcludeTypes)
			where item != null && item.baseInfo.Tier == tier
			select item;
		var uptoTierTypes =
			from item in objectTypeRepo.ItemTypes.Except(ExcludeTypes)
			where item != null && item.baseInfo.Tier <= tier
			select item;

		// The at-tier pool is tried first. An empty result falls through to the pool of this tier
		// and below.
		ret.offer = atTierTypes.Where(itemInfoTool.CanBeExported).RandomOrDefault();
		if (ret.offer == null) ret.offer = uptoTierTypes.Where(itemInfoTool.CanBeExported).RandomOrDefault();

		ret.receive = atTierTypes.Where(itemInfoTool.CanBeImported).RandomOrDefault();
		if (ret.receive == null) ret.receive = uptoTierTypes.Where(itemInfoTool.CanBeImported).RandomOrDefault();

		// A missing offer or receive type at this point means neither pool had a candidate.
		if (ret.offer == null) throw new NullReferenceException("ret.offer");
		if (ret.receive == null) throw new NullReferenceException("ret.receive");

		// The amount is the offer's price times 1.25, divided by the receive's price, rounded and
		// capped at 50. For example, prices 8 and 2 give 8 × 1.25 / 2 = 5.
		ret.ReceiveGoodsPerOfferGoods = Mathf.RoundToInt(Mathf.Min(50f, (itemInfoTool.Price(ret.offer, 0) * OutputMultiplier) / itemInfoTool.Price(ret.receive, 0)));
		return ret;
	}
}
