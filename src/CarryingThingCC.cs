/*
 * Base controller for world objects that hold one GameObject at a time. Pickup removes the object
 * from its tile and parents it to this object at local origin. Drop moves it under the manager's
 * container for its type, places it at the tile's child height, lets the tile register it, and
 * frees reservations. The carried object is saved by name and picked up again after load, and on
 * destroy a held object with Meta is dropped on the current tile.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using Zenject;

public class CarryingThingCC<T> : WorldObjectController<T> where T : ComponentInfo
{
	[NotNull] private GameObjectManager gameObjectManager;
	[CanBeNull] protected GameObject carrying;
	[SerializeField] private string _carrying;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		gameObjectManager = injectionFastPath.gameObjectManager;
	}

	public void Drop([CanBeNull] Tile t)
	{
		// A null tile is logged and the item stays carried.
		if (t == null)
		{
			Debug.LogException(new Exception("Tile is null"));
			return;
		}

		if (carrying != null)
		{
			if (carrying.HasMeta())
			{
				carrying.SetParent(gameObjectManager.GetParentFor(carrying.GetObjectType()));
			}
			else
			{
				// An object without Meta has no type container, so it is unparented and logged.
				carrying.SetParent();
				Debug.LogException(new Exception($"No Meta for {carrying}"));
			}
			if (carrying == null)
			{
				throw new NullReferenceException(nameof(carrying));
			}
			var carryingTransform = carrying.transform;
			if (carryingTransform == null)
			{
				throw new ArgumentNullException(nameof(carryingTransform));
			}
			// Tile x and y map to world x and z.
			carryingTransform.SetPositionAndRotation(new Vector3(t.x, t.type.ChildHeight, t.y), Quaternion.identity);
			t.ProcessDrop(in carrying);
			carrying.SetActive(true);
			this.Free(carrying);
		}
		// The tile is freed even when nothing was carried.
		this.Free(t);
		carrying = null;
	}

	public void Pickup([NotNull] GameObject go)
	{
		if (go == null)
		{
			throw new ArgumentNullException(nameof(go));
		}

		TileManager.Get(in go)?.ProcessPickup(go);
		carrying = go;
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		go.SetParent(gameObject);
		if (carrying == null)
		{
			throw new NullReferenceException(nameof(carrying));
		}
		var carryingTransform = carrying.transform;
		if (carryingTransform == null)
		{
			throw new ArgumentNullException(nameof(carryingTransform));
		}
		carryingTransform.localPosition = new Vector3(0, 0, 0);
		carryingTransform.localRotation = Quaternion.identity;
	}

	private void OnDestroy()
	{
		var tile = this.GetTile();
		if (carrying != null && tile != null && carrying.HasMeta())
		{
			Drop(tile);
		}
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		SerializationUtil.GameObjectToString(carrying, ref _carrying);
	}

	public override void OnDelayedDeserialize()
	{
		// An empty saved name means nothing was carried.
		if(!string.IsNullOrEmpty(_carrying))
		{
			SerializationUtil.StringToGameObject(_carrying, ref carrying);
			if (carrying == null)
			{
				throw new NullReferenceException(nameof(carrying));
			}
			Pickup(carrying);
		}
	}
}
