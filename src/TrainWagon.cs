/*
 * Wagon type data plus its controller. Each wagon subscribes to drop and pickup events on its
 * tile. A dropped item is loaded by a wagon on that tile that can load: the item is reserved,
 * removed from the tile and parented to the wagon at CargoHeight. A pickup of that item clears the
 * wagon's cargo. Because instances can't be injected one by one, every handler searches the shared
 * wagon collection.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;
using Random = UnityEngine.Random;
using Object = System.Object;
using UE = UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Zenject;

[Serializable]
[Documentation("A wagon of a train.", DocumentationAttribute.EInfoType.Vehicle)]
public class TrainWagonInfo : ComponentInfo
{
	[Documentation("Can carry cargo.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool Cargo;
	[Documentation("Height of carried cargo.", DocumentationAttribute.EInfoType.Unspecified)]
	public float CargoHeight;

	public override Type InstantiationType => typeof(TrainWagonCC);
}

[Serializable]
public class TrainWagonCC : WorldObjectController<TrainWagonInfo>
{
	/// <summary>
	/// Not serialized; saved through _cargorep.
	/// </summary>
	[NonSerialized]
	public GameObject cargo;
	[NonSerialized][CanBeNull]
	public Train train;

	[Inject][NotNull] private GameObjectManager gameObjectManager;
	[Inject][NotNull][ItemNotNull] private List<TrainWagonCC> trainWagonCollection; // can't currently use injection per Instance, so we inject collections and filter them :(
	public AnimationCC animationcc;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
	    gameObjectManager = injectionFastPath.gameObjectManager;
	    trainWagonCollection = injectionFastPath.trainWagonCollection;
    }

	/// <summary>
	/// Recomputed from the wagon's current tile on each access.
	/// </summary>
	[NotNull] public SubTile SubTile => GetSubTileForHeight(this.GetTileNotNull());
	
	public void InitTrain([NotNull] Train _train)
	{
		if (_train == null) throw new ArgumentNullException(nameof(_train));
		train = _train;
		animationcc = GetComponent<AnimationCC>();
	}
	
	public bool CanLoad()
	{
		// Loading needs a cargo-capable type, no current cargo, availability, a train, and a
		// locomotive that is absent or stopped.
		return type.Cargo && cargo == null && this.Available() && train != null &&
		       (train.locomotive == null || train.locomotive.state == LocomotiveCC.TrainState.Stopped)
		       ;
	}

	/// <summary>
	/// Static form so it can be passed to Where as a method group.
	/// </summary>
	private static bool CanLoad([NotNull] TrainWagonCC twc) => twc.CanLoad();

	private void Start()
	{
		RegisterToCurrentTile();
	}

	private void OnDestroy()
	{
		// Cargo is reparented out of the wagon before the wagon is destroyed.
		if (cargo != null) UnloadCargo();
		UnregisterFromCurrentTile();
	}

	public void UnregisterFromCurrentTile()
	{
		if (this == null) return;
		if (gameObject == null) throw new NullReferenceException("gameObject");
		var aTile = TileManager.Get(gameObject);
		if (aTile != null)
		{
			// A failure while unsubscribing is only logged, so OnDestroy carries on.
			try
			{
				aTile.OnDrop -= ProcessDrop;
				aTile.OnPickup -= ProcessPickup;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
	
	/// <summary>
	/// Handlers attach to the tile found at this call, and unregistering detaches them from
	/// whatever tile the wagon is on at that later call.
	/// </summary>
	public void RegisterToCurrentTile()
	{
		if (this == null) throw new NullReferenceException("this");
		if (gameObject == null) throw new NullReferenceException("gameObject");
		var aTile = TileManager.Get(gameObject);
		if (aTile != null)
		{
			aTile.OnDrop += ProcessDrop;
			aTile.OnPickup += ProcessPickup;
		}
	}
	
	public void LoadCargo([NotNull] GameObject objectToLoad)
	{
		if (this == null) throw new NullReferenceException("this");
		if (gameObject == null) throw new NullReferenceException("objectToLoad");
		if (objectToLoad == null) throw new NullReferenceException("objectToLoad");
		cargo = objectToLoad;
		this.Reserve(cargo);
		// The item leaves its tile's contents before it is parented to the wagon.
		TileManager.GetNotNull(cargo).Unregister(cargo);
		cargo.SetParent(gameObject);
		if (cargo == null) throw new NullReferenceException("cargo");
		var cargoTransform = cargo.transform;
		if (cargoTransform == null) throw new ArgumentNullException("cargoTransform");
		// For example, a CargoHeight of 1.2 puts the cargo 1.2 units above the wagon's origin,
		// unrotated relative to the wagon.
		cargoTransform.localPosition = Vector3.up * type.CargoHeight;
		cargoTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
	}
	
	public void UnloadCargo()
	{
		if (cargo == null) throw new NullReferenceException("cargo");
		
		// Items with meta go under the manager's parent for their type; any others go to the scene
		// root and an error is logged.
		if (cargo.HasMeta())
		{
			var type = cargo.GetObjectType();
			cargo.SetParent(gameObjectManager.GetParentFor(type));
		}
		else
		{
			cargo.SetParent(null);
			Debug.LogException(new Exception($"No Meta for {cargo}"));
		}
		
		if (cargo == null) throw new NullReferenceException("cargo");
		var cargoTransform = cargo.transform;
		if (cargoTransform == null) throw new ArgumentNullException("cargoTransform");
		cargoTransform.localPosition = Vector3.zero;
		// The reservation taken in LoadCargo is released.
		this.Free(cargo);
		cargo = null;
	}

	private void ProcessDrop([NotNull] GameObject go)
	{
		if (this == null) return;
		if (go == null) throw new ArgumentNullException(nameof(go));
		if (go.GetObjectType().IsItem)
		{
			// The first free wagon on the drop tile loads the item, unless a wagon already holds it.
			if (trainWagonCollection.Any(x => x != null && x.cargo == go)) return;
			foreach (
				var wagon in trainWagonCollection.Where(CanLoad).Where(x => TileManager.Get(x) == TileManager.Get(go))
			)
			{
				if (wagon != null)
				{
					wagon.LoadCargo(go);
					break;
				}
			}
		}
	}

	private void ProcessPickup([NotNull] GameObject go)
	{
		if (this == null) return;
		if (go.GetObjectType().IsItem)
		{
			foreach (
				var wagon in trainWagonCollection.Where(x => x != null && x.cargo == go).Where(x => TileManager.Get(x) == TileManager.Get(go))
			)
			{
				if (wagon.cargo == go)
				{
					wagon.cargo = null;
				}
			}
		}
	}
	
	[SerializeField]
	private string _cargorep;
	
	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		_cargorep = null;
		SerializationUtil.GameObjectToString(cargo, ref _cargorep);
	}
	
	public override void OnDelayedDeserialize()
	{
		GameObject go = null;
		// A null or empty string means no cargo; otherwise the object is resolved and loaded
		// again, which re-reserves and reparents it.
		if (!string.IsNullOrEmpty(_cargorep))
		{
			SerializationUtil.StringToGameObject(_cargorep, ref go);
			LoadCargo(go);
		}
	}
}
