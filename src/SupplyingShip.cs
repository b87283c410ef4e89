/*
 * Models an off-screen supply ship that runs timed legs between home and the island's harbour.
 * Update counts down timeLeft and advances ShipState, while ApproachHarbour spawns a CargoShip,
 * buys import goods and hands them over to it. Each purchase reserves its destination tile in the
 * harbour. While the cargo ship exists, the state follows its mode; once the cargo ship is gone,
 * the supply ship heads home. For saving, the cargo ship reference and the goods are stored as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[Serializable]
public class SupplyingShip : ISerializationCallbackReceiver
{
	public float timeLeft;
	public ShipState shipState;
	[NonSerialized]
	[NotNull]
	public List<ObjectType> goods = new List<ObjectType>();

	public enum ShipState
	{
		MovingHome,
		Load,
		Export,
		Import,
		Waiting,
		MovingToIsland,
		ApproachingHarbor,
		LeavingHarbor
	}

	[Inject]
	[NotNull]
	private List<HarbourCC> harbours;

	[NonSerialized]
	[CanBeNull]
	public CargoShipCC cargoShip;

	public float travelTime = 10f;

	public float loadTime = 5f;

	[CanBeNull]
	private HarbourCC harbour;

	[Inject]
	[NotNull]
	private ObjectDestroyer objectDestroyer;

	[Inject]
	[NotNull]
	private ObjectFactory objectFactory;

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private GlobalInfo globalInfo;

	[Inject]
	[NotNull]
	private ItemInfoTool itemInfoTool;

	public void Init([NotNull] HarbourCC _harbour)
	{
		harbour = _harbour;
	}

	/// <summary>
	/// MovingHome turns into Load after loadTime. Load is re-checked every frame until an enabled
	/// harbour exists, then travels for travelTime. MovingToIsland ends in Waiting, which has no
	/// case here, so only an outside call such as ApproachHarbour moves it on.
	/// </summary>
	public void Update()
	{
		timeLeft -= Time.deltaTime;

		if (timeLeft <= 0f)
		{
			switch (shipState)
			{
				case ShipState.MovingHome:
					shipState = ShipState.Load;
					timeLeft = loadTime;
					break;
				case ShipState.Load:
					if (GetHarbour() != null)
					{
						shipState = ShipState.MovingToIsland;
						timeLeft = travelTime;
					}
					break;
				case ShipState.MovingToIsland:
					shipState = ShipState.Waiting;
					break;
				case ShipState.Export:
				case ShipState.Import:
				case ShipState.ApproachingHarbor:
				case ShipState.LeavingHarbor:
					// timeLeft is not reset in these states, so this branch runs every frame. With
					// no cargo ship the supply ship goes home; otherwise the cargo ship's IMPORT,
					// EXPORT or LEAVE mode is copied over.
					if (cargoShip == null)
					{
						shipState = ShipState.MovingHome;
						timeLeft = travelTime;
					}
					else
					{
						if (cargoShip.currentMode == CargoShipCC.ShipMode.IMPORT)
						{
							shipState = ShipState.Import;
							return;
						}
						if (cargoShip.currentMode == CargoShipCC.ShipMode.EXPORT)
						{
							shipState = ShipState.Export;
							return;
						}
						if (cargoShip.currentMode == CargoShipCC.ShipMode.LEAVE)
						{
							shipState = ShipState.LeavingHarbor;
						}
					}
					break;
			}

		}
	}

	public void ApproachHarbour()
	{
		if (harbour == null && harbours != null)
		{
			harbour = GetHarbour();
		}
		if (harbour == null)
		{
			return;
		}
		// The cargo ship is created before LoadGoods runs, so the purchase size can come from its
		// CargoAmount.
		cargoShip = objectFactory.Create("CargoShip", 0f, 0f, null, 0f, 0f, -1, Faction.Neutral, true).GetComponent<CargoShipCC>();
		if (cargoShip == null)
		{
			throw new NullReferenceException("cargoShip");
		}
		try
		{
			LoadGoods();
			if (cargoShip != null && harbour != null)
			{
				cargoShip.InitShip(goods, harbour, true);
			}
		}
		catch (Exception e)
		{
			throw new Exception("Error initializing ship", e);
		}
		try
		{
			if (cargoShip == null)
			{
				throw new NullReferenceException("cargoShip2");
			}
			cargoShip.exportCargo = new List<List<GameObject>>();
			for (int i = 0; i < 8; i++)
			{
				cargoShip.exportCargo.Add(new List<GameObject>());
			}
		}
		catch (Exception e)
		{
			throw new Exception("Error creating export cargo", e);
		}
		shipState = ShipState.ApproachingHarbor;
	}

	[CanBeNull]
	private HarbourCC GetHarbour()
	{
		if (harbours == null)
		{
			return null;
		}
		return harbours.FirstOrDefault((HarbourCC h) => h != null && h.enabled);
	}

	/// <summary>
	/// With import off, goods stay empty. In automation mode the harbour buys min(empty storage
	/// tiles, capacity) stacks, for example 3 empty tiles and capacity 8 give 3 attempts. Each
	/// stack is a random importable type taken from a random exit hopper's filter, and no tile is
	/// reserved for it. Otherwise up to capacity shuffled free tiles from the output stockpiles
	/// each get one stack of a random importable type that the stockpile owning that tile accepts.
	/// </summary>
	private void LoadGoods()
	{
		goods.Clear();
		if (harbour == null)
		{
			throw new NullReferenceException("harbour");
		}
		if (!harbour.import)
		{
			return;
		}
		int num = 8;
		if (cargoShip != null)
		{
			num = cargoShip.type.CargoAmount;
		}
		if (harbour.automationMode)
		{
			int num2 = harbour.storage.allTiles.Count((Tile t) => t != null && !t.itemsOnTile.Any<GameObject>());
			for (int i = 0; i < Mathf.Min(num2, num); i++)
			{
				if (harbour == null)
				{
					throw new NullReferenceException("harbour");
				}
				ExitHopperCC exitHopperCC = harbour.hoppers.ExitHoppers.RandomOrDefault<ExitHopperCC>();
				if (exitHopperCC != null)
				{
					ObjectType otype = exitHopperCC.typeFilter.acceptedtypes.Where(new Func<ObjectType, bool>(itemInfoTool.CanBeImported)).RandomOrDefault<ObjectType>();
					ImportOneStackToTile(otype, null);
				}
			}
			return;
		}
		foreach (Tile tile in harbour.outputStockpiles.Where((IGoodContainer s) => s != null).SelectMany((IGoodContainer s) => s.GetFreeTiles(null, false, false)).ToList<Tile>().Shuffle<Tile>().Take(num).ToList<Tile>())
		{
			if (harbour != null)
			{
				IGoodContainer goodContainer = harbour.outputStockpiles.FirstOrDefault((IGoodContainer e) => e != null && e.GetTiles().Contains(tile));
				if (goodContainer != null)
				{
					ObjectType otype2 = goodContainer.GetTypeFilter().acceptedtypes.Where(new Func<ObjectType, bool>(itemInfoTool.CanBeImported)).RandomOrDefault<ObjectType>();
					ImportOneStackToTile(otype2, tile);
				}
			}
		}
	}

	private void ImportOneStackToTile([CanBeNull] ObjectType type, [CanBeNull] Tile tile)
	{
		if (type != null && type.itemInfo != null)
		{
			int num = type.itemInfo.StackCount;
			// A stack costs twice its unit price times its size, so 10 items at price 3 cost 60.
			// If there is not enough money, nothing is bought or reserved.
			int num2 = num * itemInfoTool.Price(type, 0) * 2;
			if (num2 <= globalInfo.Money)
			{
				globalInfo.Money -= num2;
				if (tile != null)
				{
					// The tile is reserved for a whole stack, both in general and as a harbour
					// reservation, and is listed once per unit in the harbour's import
					// reservations for this type.
					tile.reservationCount += num;
					tile.reservationCountHarbour += num;
				}
				if (harbour != null && !harbour.ReservedTilesForImportGoods.ContainsKey(type))
				{
					harbour.ReservedTilesForImportGoods.Add(type, new List<Tile>());
				}
				if (tile != null)
				{
					for (int i = 0; i < num; i++)
					{
						if (harbour != null)
						{
							List<Tile> reservedTilesForImportGoods = harbour.ReservedTilesForImportGoods[type];
							if (reservedTilesForImportGoods != null)
							{
								reservedTilesForImportGoods.Add(tile);
							}
						}
					}
				}
				if (tile != null)
				{
					tile.incomingObjectType = type;
				}
				this.goods.Add(type);
			}
		}
	}

	[SerializeField]
	private string[] _goods;

	[SerializeField]
	private string _cargoShip;

	public void OnBeforeSerialize()
	{
		SerializationUtil.MonoBehaviourToString(cargoShip, ref _cargoShip); _goods = (from e in this.goods
																			  where e != null
																			  select e.name).ToArray<string>();
	}

	public void OnAfterDeserialize()
	{
		ExtInjection.Inject(this);
		if (!string.IsNullOrEmpty(_cargoShip))
		{
			SerializationUtil.StringToMonoBehaviour<CargoShipCC>(_cargoShip, ref this.cargoShip);
		}
		// A missing or empty name array keeps the current goods list.
		if (_goods != null && _goods.Any<string>())
		{
			this.goods = (from e in _goods
						  where e != null
						  select e).Select(new Func<string, ObjectType>(objectTypeRepo.Get)).ToList<ObjectType>();
		}
	}

	/// <summary>
	/// Only the spawned cargo ship is destroyed; the state, goods and reservations stay as they
	/// are.
	/// </summary>
	public void Abort()
	{
		if (cargoShip != null)
		{
			objectDestroyer.Destroy(cargoShip.gameObject, true);
		}
	}
}
