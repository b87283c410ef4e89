/*
 * Runs a trade caravan building: it keeps a list of trade recipes, regenerates them once per
 * in-game day, and lets the player swap one owned item for several items of another type spawned
 * on free tiles nearby. InjectFrom wires the dependencies and registers UpdateOffers with a
 * once-per-second manager. UpdateOffers compares the day count, shifted by a quarter cycle,
 * against the last update before calling UpdateRecipes. Before serialization, recipes are
 * flattened into parallel name and amount lists, and after deserialization they are rebuilt from
 * those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class TradeCaravanCC : BuildingCC<TradeCaravanInfo> {

	[Inject, NotNull]
	private TradeCaravanRecipeGenerator tradeCaravanRecipeGenerator;
	[Inject, NotNull]
	private CampaignProgress campaignProgress;
	[Inject, NotNull]
	private TagRepo tagRepo;
	[Inject, NotNull]
	private ObjectFactory objectFactory;
	[Inject, NotNull]
	private TileEnumerator tileEnumerator;
	[Inject, NotNull]
	private Localization localization;
	[Inject, NotNull]
	private ObjectTypeRepo objectTypeRepo;
	[InjectOptional] private DayNight dayNight;

	[ItemNotNull]
	private List<TradeCaravanRecipe> recipes;
	private int lastOfferUpdate;
	/// <summary>
	/// This field is static, so the one-minute cooldown on new-offer messages is shared by every
	/// caravan.
	/// </summary>
	private static float LastMessageTime;

	[SerializeField] private List<string> _offers;
	[SerializeField] private List<string> _receives;
	[SerializeField] private List<int> _amounts;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);

		tradeCaravanRecipeGenerator = injectionFastPath.tradeCaravanRecipeGenerator ?? throw new Exception("tradeCaravanRecipeGenerator");
		tagRepo = injectionFastPath.tagRepo;
		objectFactory = injectionFastPath.objectFactory;
		tileEnumerator = injectionFastPath.tileEnumerator;
		campaignProgress = injectionFastPath.campaignProgress ?? throw new Exception("campaignProgress");
		localization = injectionFastPath.localization;
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		dayNight = injectionFastPath.dayNight;

		signalBus = injectionFastPath.signalBus;
		injectionFastPath.everySecondManager.Register(UpdateOffers, gameObject, "Update caravan offers");
	}

	public int SecondsUntilNextUpdate() {
		if (dayNight == null) {
			return 0;
		}
		// Gives the time until dayNight.time next reaches a fraction of 0.25, where UpdateOffers
		// switches days. For example, time 3.9 gives 1 - 0.9 + 0.25 = 0.35 of a cycle remaining.
		var part = 1f-(dayNight.time % 1f)+0.25f;
		part %= 1f;
		return Mathf.FloorToInt(part*dayNight.cyclelength);
	}

	private void UpdateOffers () {
		if (dayNight == null) return;
		// Shifting by 0.25 puts each day boundary at a quarter into the cycle. Time 4.2 still
		// counts as day 3 and time 4.3 as day 4, so recipes refresh once per cycle.
		if (Mathf.FloorToInt(dayNight.time-0.25f) <= lastOfferUpdate) return;
		lastOfferUpdate = Mathf.FloorToInt(dayNight.time-0.25f);

		UpdateRecipes();

		var tile = gameObject.GetTile();
		// The message goes out only for a visible caravan, and at most once every 60 seconds
		// across all caravans.
		if (tile?.visible == true && Time.time > LastMessageTime + 60f) {
			signalBus.Fire(new Signal.EventHappened(
				localization.Get("Message.TradeCaravan.NewContent"),
				"Refine", gameObject, gameObject.GetTile(),
				MessageInfo.EJingle.Positive,
				false
			));
			LastMessageTime = Time.time;
		}
	}

	[NotNull, ItemNotNull]
	public List<TradeCaravanRecipe> TradeOffers () {
		return recipes ?? throw new Exception("No recipes set up");
	}

	private void Start() {
		// Recipes that are already present, such as restored ones, are kept.
		if (recipes == null || !recipes.Any()) {
			UpdateRecipes();
		}
	}

	private void UpdateRecipes() {
		var tier = campaignProgress.Tier;
		// Requests five recipes at the current campaign tier. The generator skips any recipe that
		// fails, so fewer may come back.
		recipes = tradeCaravanRecipeGenerator.GetRecipes(5, tier);

		// Refreshes the caravan UI, if one exists in the scene, so it shows the new recipes.
		var caravanIpc = FindObjectOfType<TradeCaravanIPC>();
		if (caravanIpc != null) {
			caravanIpc.UpdateUI();
		}
	}

	[CanBeNull]
	public List<Tile> GetFreeTiles(int count) {
		// Searches tiles within range 15 of the caravan and returns exactly count free ones. It
		// returns null when there are fewer, so a trade never spawns only part of its goods.
		var freeTiles = tileEnumerator.TilesAround(gameObject, 15, default(Vector2)).Where(t => t.IsFreeSolidUnreservedTile()).Take(count);
		if (freeTiles.Count() < count) {
			return null;
		}
		return freeTiles.ToList();
	}

	public void ExecuteTrade([CanBeNull] TradeCaravanRecipe offer) {
		if (offer == null) return;
		if (offer.offer == null) {
			throw new NullReferenceException("offer.offer");
		}

		var offerItem = GetOffer(offer.offer);
		// Without a player-owned item of the offered type, the trade does nothing.
		if (offerItem == null) return;

		var tiles = GetFreeTiles(offer.ReceiveGoodsPerOfferGoods);
		if (tiles == null) {
			signalBus.Fire(new Signal.EventHappened(
				localization.Get("Message.TradeCaravan.NoSpace"),
				"Warning", gameObject, gameObject.GetTile(),
				MessageInfo.EJingle.Neutral,
				true
			));
			return;
		}

		// The offered item is destroyed only after space is confirmed. One received item is then
		// created per tile, giving ReceiveGoodsPerOfferGoods items in total.
		objectDestroyer.Destroy(offerItem, true);

		foreach (var t in tiles) {
			objectFactory.Create(offer.receive, t);
		}
	}

	[CanBeNull]
	public GameObject GetOffer([NotNull] ObjectType offerType) {
		return tagRepo.AllByType(offerType).FirstOrDefault(o => {
			// An item counts as the player's when the tile it stands on belongs to the player
			// faction.
			return o != null && o.GetTile()?.faction == Faction.Player;
		});
	}

	public bool CanExecuteTrade([CanBeNull] TradeCaravanRecipe offer) {
		if (offer == null) return false;
		if (offer.offer == null) throw new NullReferenceException("offer.offer");
		// Runs the same checks as ExecuteTrade without changing anything.
		return GetOffer(offer.offer) != null && GetFreeTiles(offer.ReceiveGoodsPerOfferGoods) != null;
	}

	public override void OnBeforeSerialize() {
		base.OnBeforeSerialize();
		if (recipes != null) {
			// The three lists stay index-aligned, so entry i of each one describes recipe i.
			_offers = recipes.Select(r => r.offer.name).ToList();
			_receives = recipes.Select(r => r.receive.name).ToList();
			_amounts = recipes.Select(r => r.ReceiveGoodsPerOfferGoods).ToList();
		}
	}

	public override void OnDelayedDeserialize() {
		base.OnDelayedDeserialize();
		if (recipes == null) recipes = new List<TradeCaravanRecipe>();
		recipes.Clear();
		if (_offers != null && _receives != null && _amounts != null) {
			// The loop count follows _offers, and each type is looked up again by its stored name.
			for (int i = 0; i < _offers.Count; i++) {
				var r = new TradeCaravanRecipe();
				r.offer = objectTypeRepo.Get(_offers[i]);
				r.receive = objectTypeRepo.Get(_receives[i]);
				r.ReceiveGoodsPerOfferGoods = _amounts[i];
				recipes.Add(r);
			}
		}
	}

}
