/*
 * Keeps one ItemStorage per item type and answers load, unload and count queries for a cargo
 * carrier. On injection it creates a storage for each entry in itemTypes, and the initialized
 * flag, serialized with the storage list, keeps a restored hold from creating them a second time.
 * Lookups by type object or by name go through Get(string), which caches the result and adds a
 * storage for an unknown name. Load and unload methods pass their work on to the matching
 * storages, and after deserialization the hold passes itself to ExtInjection.Inject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[Serializable]
[Bind(Bind.From.New, Bind.As.Transient)]  
public class CargoHold : ISerializationCallbackReceiver
{

	[NotNull] [SerializeField] [ItemNotNull]
	public List<ItemStorage> storages = new();

	[NotNull] [Inject] private ItemTypes itemTypes;
	[NotNull] [Inject] private DiContainer diContainer;

	/// <summary>
	/// Lazily filled cache from a type name's hash code to its storage, so repeated Get calls skip
	/// the linear search through storages.
	/// </summary>
	[NotNull]
	private Dictionary<int, ItemStorage> bufferedStorage = new();

	public bool initialized = false;

	[CanBeNull] [InjectOptional]
	private InputUtil inputUtil;

	[Inject]
	private void Initialize() {
		if (!initialized) {
			foreach (var t in itemTypes) {
				if (t == null) {
					throw new NullReferenceException("t");
				}

				// Storages are built through the container so their own injected members are
				// filled.
				var storage = diContainer.Instantiate<ItemStorage>();
				storage.type = t.name;
				storages.Add(storage);
			}

			initialized = true;
		}
	}

	public int GetTotalLoad() {
		return storages.Select(s => s.content).Sum();
	}

	public float GetTotalUnreservedLoad() {
		// Counts units not yet set aside for unloading, e.g. content 5, tounload 2, beingunloaded
		// 1 gives 2 for that storage.
		return storages.Select(s => s.content - s.tounload - s.beingunloaded).Sum();
	}

	[NotNull]
	public ItemStorage Get([NotNull] ObjectType type) {
		if (type == null) {
			throw new ArgumentNullException("type");
		}

		return Get(type.name);
	}

	[NotNull]
	public ItemStorage Get([NotNull] string type) {
		var hashCode = type.GetHashCode();
		// On a cache miss the list is searched by name; a missing name gets a new storage made
		// with plain construction rather than through the container, and either result is cached
		// before it is returned.
		if (!bufferedStorage.ContainsKey(hashCode)) {
			var ret = storages.FirstOrDefault(e => e.type == type);

			if (ret == null) {
				Debug.LogWarning("No storage found for " + type);
				ret = new ItemStorage { type = type };
				storages.Add(ret);
			}

			bufferedStorage.Add(hashCode, ret);
			return ret;
		}

		var ret2 = bufferedStorage[hashCode];
		if (ret2 == null) {
			throw new NullReferenceException("ret2");
		}

		return ret2;
	}

	public void LoadItem([NotNull] GameObject go) {
		if (go == null) {
			throw new ArgumentNullException("go");
		}

		var objectType = go.GetObjectType();
		Get(objectType).AddUnit();
	}

	public void UnloadAll() {
		foreach (var s in storages) {
			s.IssueOrderToUnloadAll();
		}
	}

	public void HaltUnloadAll() {
		foreach (var s in storages) {
			s.IssueOrderToHaltUnloadAll();
		}
	}

	public void Unload([NotNull] ObjectType type) {
		if (type == null) {
			throw new ArgumentNullException("type");
		}

		// Runs QuantityModifier times, or once when no InputUtil is injected; with the left button
		// held each pass issues one unload order, with the right button held each pass cancels
		// one, and with neither held nothing happens.
		for (int i = 0; i < (inputUtil?.QuantityModifier() ?? 1); i++) {
			if (Input.GetMouseButton(0)) {
				Get(type).TryToIssueUnloadOrder();
			}
			else if (Input.GetMouseButton(1)) {
				Get(type).TryToCancelUnloadOrder();
			}
		}
	}

	private static bool MarkedForUnload([NotNull] ItemStorage items) {
		// A storage counts as marked only while more units are ordered than are already moving,
		// e.g. tounload 3 and beingunloaded 3 is not marked.
		return items.tounload - items.beingunloaded > 0;
	}

	[NotNull]
	public IEnumerable<ItemStorage> ItemsMarkedForUnload() =>
		storages.Where(MarkedForUnload);

	public void OnBeforeSerialize() { }

	public void OnAfterDeserialize() {
		ExtInjection.Inject(this);
	}

	[NotNull]
	public List<(ObjectType type, int count)> GetLoadedTypes() {
		var ret = new List<(ObjectType, int)>();

		// Storages that are empty or have no objectType are left out of the result.
		foreach (var s in storages.Where(s => s.content > 0)) {
			if (s != null && s.objectType != null) {
				ret.Add((s.objectType, s.content));
			}
		}

		return ret;
	}

	public List<ObjectType> AsTypeList() {
		var ret = new List<ObjectType>();
		foreach (var s in storages) {
			// Adds one entry per unit, so a storage with content 3 contributes its objectType
			// three times.
			for (int i = 0; i < s.content; i++) {
				ret.Add(s.objectType);
			}
		}

		return ret;
	}

	public int Count([NotNull] ObjectType type) {
		if (type == null) {
			throw new NullReferenceException("type");
		}

		// Because this goes through Get, asking about an unknown type logs a warning and adds and
		// caches a storage for it.
		return Get(type).content;
	}

}
