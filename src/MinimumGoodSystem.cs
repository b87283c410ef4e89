/*
 * Keeps minimum stocks of goods topped up for the map's MinimumGoodInfo components. Check runs
 * through the EveryFifthSecondManager registration and parses each count*type entry. It compares
 * the required count with Count, which adds matching tagged items to the ship's cargo, and Spawn
 * announces any shortfall and adds it to the ship's cargo hold. When there is no ship instance,
 * nothing is added.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 1, false)]
public class MinimumGoodSystem
{
	[Inject] [NotNull] private MapInfo mapInfo;
	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject] [NotNull] private TagRepo tagRepo;
	[Inject] [NotNull] private Localization localization;
	[Inject] [NotNull] private SignalBus signalBus;

	[Inject]
	private void Init([NotNull] EveryFifthSecondManager fiveSeconds)
	{
		fiveSeconds.Register(Check, new GameObject("Dummy"), "MinimumGoodSystem");
	}

	private void Check()
	{
		foreach (var minimumGoodInfo in mapInfo.CIs<MinimumGoodInfo>())
		{
			var goodarray = minimumGoodInfo.Goods.NN("goods").Split(',');
			foreach (var good in goodarray)
			{
				// For the entry 5*log, count is 5 and the type name is log.
				var count = good.Split('*')[0].NN("0").ToInt();
				var desiredType = objectTypeRepo.Get(good.Split('*')[1].NN("0"));
				// If the world and cargo together hold 2 logs, missing is 3, so 3 are added.
				var missing = count - Count(desiredType);
				if (missing > 0) Spawn(desiredType, missing);
			}
		}
	}

	private void Spawn([NotNull] ObjectType type, int missing)
	{
		var ship = ShipCC.instance;
		if (ship == null) return;
		// The message goes out before the cargo is changed.
		signalBus.Fire(new Signal.EventHappened(localization.Get("Message.MinimumGood", type.localizedName), "Help",
			ship.gameObject, ship.GetTile(), MessageInfo.EJingle.Neutral, true), null);
		ship.cargoHold.Get(type).content += missing;
	}

	private int Count([NotNull] ObjectType type)
	{
		if (ShipCC.instance == null) return 0;
		// Goods outside the ship count toward the minimum as well, so they are not duplicated into
		// the cargo.
		return tagRepo.CountItems(type) + ShipCC.instance.cargoHold.Get(type).content;
	}
}
