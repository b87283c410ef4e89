/*
 * Keeps a depot's entry and exit hoppers in two lists and takes their tiles out of the depot
 * storage's tile list, so hopper tiles are not treated as storage. Unregistering reverses this.
 * For saving, the lists and the storage tile positions are turned into serializable fields.
 * Loading is deferred through DelayedDeserializationBehaviour, and only then are hoppers and tiles
 * rebuilt from those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class DepotHopperCollection : ISerializationCallbackReceiver
{
	public DepotHopperCollection([NotNull] DepotStorage _storage)
	{
		if (_storage == null)
		{
			throw new ArgumentNullException("_storage");
		}
		this.storage = _storage;
	}

	[NotNull]
	[ItemNotNull]
	public IEnumerable<Tile> Tiles
	{
		get
		{
			// Yields entry-hopper tiles before exit-hopper tiles and skips null hoppers. The
			// sequence is lazy, so it reflects the lists at the time it is enumerated.
			IEnumerable<Tile> first = from e in this.EntryHoppers
			where e != null
			select ExtGameObject.GetTile(e);
			IEnumerable<Tile> second = from e in this.ExitHoppers
			where e != null
			select ExtGameObject.GetTile(e);
			return first.Concat(second);
		}
	}

	public void RegisterHopper([NotNull] AbstractHopper hopper)
	{
		if (hopper == null)
		{
			throw new ArgumentNullException("hopper");
		}
		AbstractHopper abstractHopper = hopper;
		EntryHopperCC entryHopper;
		ExitHopperCC exitHopper;
		if (abstractHopper == null)
		{
			throw new ArgumentException(string.Format("Illegal type: {0}", hopper.GetType()));
		}
		// Entry hoppers are checked first. A hopper that is neither an entry nor an exit hopper
		// throws before any list or tile is changed.
		if ((entryHopper = (abstractHopper as EntryHopperCC)) == null)
		{
			if ((exitHopper = (abstractHopper as ExitHopperCC)) == null)
			{
				throw new ArgumentException(string.Format("Illegal type: {0}", hopper.GetType()));
			}
			this.ExitHoppers.Add(exitHopper);
		}
		else
		{
			this.EntryHoppers.Add(entryHopper);
		}
		// Registering removes the hopper's tile from storage, which is why UnregisterHopper adds
		// the tile back.
		this.storage.allTiles.Remove(TileManager.Get(hopper));
	}

	public void UnregisterHopper([NotNull] AbstractHopper hopper)
	{
		if (hopper == null)
		{
			throw new ArgumentNullException("hopper");
		}
		AbstractHopper abstractHopper = hopper;
		EntryHopperCC entryHopper;
		ExitHopperCC exitHopper;
		if (abstractHopper == null)
		{
			throw new ArgumentException(string.Format("Illegal type: {0}", hopper.GetType()));
		}
		if ((entryHopper = (abstractHopper as EntryHopperCC)) == null)
		{
			if ((exitHopper = (abstractHopper as ExitHopperCC)) == null)
			{
				throw new ArgumentException(string.Format("Illegal type: {0}", hopper.GetType()));
			}
			if (this.ExitHoppers.Contains(exitHopper))
			{
				this.ExitHoppers.Remove(exitHopper);
			}
		}
		else if (this.EntryHoppers.Contains(entryHopper))
		{
			this.EntryHoppers.Remove(entryHopper);
		}
		// The tile is added back only if it is absent, so unregistering twice does not duplicate
		// it.
		Tile item = TileManager.Get(hopper);
		if (!this.storage.allTiles.Contains(item))
		{
			this.storage.allTiles.Add(item);
		}
	}

	public void OnBeforeSerialize()
	{
		// Storage tiles are saved as Vector3 positions and rebuilt through TileManager.Get on
		// load.
		this._Storage = (from e in this.storage.allTiles
		select (Vector3)e).ToList<UnityEngine.Vector3>();
		SerializationUtil.ComponentListToString(this.EntryHoppers, ref this._EntryHoppers);
		SerializationUtil.ComponentListToString(this.ExitHoppers, ref this._ExitHoppers);
	}

	public void OnAfterDeserialize()
	{
		// Rebuilding waits until DelayedDeserializationBehaviour runs the scheduled call,
		// presumably once the referenced components can be resolved.
		DelayedDeserializationBehaviour.Schedule(new Action(this.OnDelayedDeserialize));
	}

	private void OnDelayedDeserialize()
	{
		if (this._EntryHoppers != null)
		{
			SerializationUtil.StringToComponentList<EntryHopperCC>(this._EntryHoppers, ref this.EntryHoppers, false);
		}
		if (this._ExitHoppers != null)
		{
			SerializationUtil.StringToComponentList<ExitHopperCC>(this._ExitHoppers, ref this.ExitHoppers, false);
		}
		// The storage tile list is replaced only when saved positions exist. When none were saved,
		// the existing tiles stay as they are.
		if (this._Storage != null)
		{
			this.storage.allTiles.Clear();
			this.storage.allTiles.AddRange((from v in this._Storage
			select TileManager.Get(v)).ToList<Tile>());
		}
	}

	public void RegisterExistingHoppers([NotNull] List<Tile> storageAllTiles)
	{
		// Iterates over a copy because RegisterHopper removes tiles from storage.allTiles, which
		// is typically the list passed in here.
		foreach (Tile tile in storageAllTiles.ToList<Tile>())
		{
			if (tile != null && tile.hopper != null)
			{
				this.RegisterHopper(tile.hopper);
			}
		}
	}

	[SerializeField]
	private List<string> _EntryHoppers;

	[SerializeField]
	private List<string> _ExitHoppers;

	[SerializeField]
	private List<Vector3> _Storage;

	[NonSerialized]
	[NotNull]
	private readonly DepotStorage storage;

	/// <summary>
	/// These lists are not serialized directly; they are filled from _EntryHoppers and
	/// _ExitHoppers.
	/// </summary>
	[NotNull]
	[NonSerialized]
	public List<EntryHopperCC> EntryHoppers = new List<EntryHopperCC>();

	[NotNull]
	[NonSerialized]
	public List<ExitHopperCC> ExitHoppers = new List<ExitHopperCC>();
}
