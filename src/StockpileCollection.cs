/*
 * Holds a serializable list of good containers and answers where goods of a given object type can
 * be placed. Each FreeTile overload drops null containers and those with negative priority and
 * orders the rest by Util.Priority. It then flattens their free tiles for the type and returns the
 * first tile that passes its own check. FreeTiles chains the exclude overload so each output gets
 * its own spot. Unity serialization turns the containers into strings in _elements, and rebuilding
 * happens in a delayed callback that needs the injected zoneManager. Initialize subscribes to zone
 * removal so removed zones leave the list, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#pragma warning disable 649



[System.Serializable]
[Bind(Bind.From.New, Bind.As.Transient, true, null, null, 63, false)]
public class StockpileCollection : List<IGoodContainer>, ISerializationCallbackReceiver, IInitializable, IDisposable {
	[Inject] [NotNull] SignalBus signalBus;
	[SerializeField] List<string> _elements;
	[Inject] ZoneManager zoneManager;

	[NotNull]
	IEnumerable<Tile> ExtractFreeTiles([NotNull] IGoodContainer z, [NotNull] ObjectType type) {
		return z.GetFreeTiles(type);
	}

	[CanBeNull]
	public Tile FreeTile([NotNull] ObjectType type, [NotNull] ActorCC actor) {
		return this.Where(e => e != null && e.GetPriority() >= 0)
			.OrderBy(Util.Priority)
			.Where(e => e != null)
			.SelectMany(z => ExtractFreeTiles(z, type))
			.FirstOrDefault(actor.CanAccess);
	}

	[CanBeNull]
	public Tile FreeTile([NotNull] ObjectType type) {
		return this.Where(e => e != null && e.GetPriority() >= 0)
			.OrderBy(Util.Priority)
			.Where(e => e != null)
			.SelectMany(z => ExtractFreeTiles(z, type)).FirstOrDefault();
	}

	[CanBeNull]
	public Tile FreeTile([NotNull] ObjectType type, [NotNull] IEnumerable<Tile> exclude) {
		return this.Where(e => e != null && e.GetPriority() >= 0)
			.OrderBy(Util.Priority)
			.Where(e => e!=null)
			.SelectMany(z => ExtractFreeTiles(z, type))
			.FirstOrDefault(t => {
				// Exclude may hold the same tile several times, and a tile qualifies only while
				// its empty spots outnumber its uses so far. For example, a tile with 2 empty
				// spots listed once still qualifies, but listed twice it is skipped.
				return t != null && t.EmptyStackSpots(type) > exclude.Count(x => x == t);
			});
	}

	[CanBeNull]
	[ItemNotNull]
	public List<Tile> FreeTiles([NotNull][ItemNotNull] ObjectType[] jobOutputs) {
		// Each found tile is appended before the next output is searched, so later outputs count
		// it as taken. If any output finds no tile, the whole call returns null rather than a
		// partial list.
		var usedtiles = new List<Tile>();
		foreach (var jobOutput in jobOutputs) {
			var tile = FreeTile(jobOutput, usedtiles);
			if (tile == null) {
				return null;
			}

			usedtiles.Add(tile);
		}

		return usedtiles;
	}

	public int TotalTileCount() {
		return this.Where(e => e != null).Sum(e => e.GetTiles().Count());
	}

	void CheckRemove([NotNull] Signal.ZoneRemoved z) {
		if (z != null && z.zone is IGoodContainer goodContainer) {
			this.SafeRemove(goodContainer);
		}
	}

	[NotNull]
	public IEnumerable<GameObject> AllItems() {
		return this.Where(e => e != null).SelectMany(z => z.ProvidedItems());
	}

#region Serialization

	public void OnBeforeSerialize() {
		_elements = new List<string>();

		foreach (var z in this) {
			if (z != null) {
				string result = null;
				if (z is ZoneCC zone) {
					SerializationUtil.ZoneToString(zone, ref result);
				}
				else if (z is MonoBehaviour monoBehaviour) {
					SerializationUtil.MonoBehaviourToString(monoBehaviour, ref result);
				}
				else {
					Debug.LogException(new Exception($"Don't know how to serialize {z}."));
				}
				_elements.Add(result);
			}
		}
	}

	public void OnAfterDeserialize() {
		// Injection here supplies zoneManager, and the list itself is rebuilt later in the
		// scheduled callback.
		this.Inject();
		DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
	}

	void OnDelayedDeserialize() {
		if (_elements == null) {
			return;
		}

		foreach (var element in _elements) {
			if (zoneManager == null) {
				throw new NullReferenceException("zoneManager");
			}
				
			// Each string is first read as a stockpile zone. If that throws, it is read as a
			// MonoBehaviour reference, which is added only when it is a good container.
			try {
				zoneManager.StringToZone<StockpileZoneCC>(element, out var result);
				if (result != null) {
					Add(result);
				}
			}
			catch (Exception) {
				MonoBehaviour monoBehaviour = null;
				SerializationUtil.StringToMonoBehaviour(element, ref monoBehaviour);
				if (monoBehaviour is IGoodContainer goodContainer) {
					Add(goodContainer);
				}
			}
		}
	}

	public void Initialize() {
		signalBus.Subscribe<Signal.ZoneRemoved>(CheckRemove);
	}

	public void Dispose() {
		signalBus.TryUnsubscribe<Signal.ZoneRemoved>(CheckRemove);
	}

#endregion

	public bool AnyValid() {
		return this.Any(s => s != null && s.GetTiles().Any());
	}
}
