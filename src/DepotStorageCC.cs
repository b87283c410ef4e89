/*
 * A depot storage component that acts as a logistics client. Its type filter decides what it
 * requests, and its tiles, minus hopper tiles, hold the items it provides. It hands out free tiles
 * to logistics clients, with a per-client quota, and creates crane jobs. The filter and the
 * logistics-target list are saved as strings. They are restored in the delayed deserialization
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class DepotStorageCC : PickerCC<DepotInfo>, IGoodContainer, ILogisticsClient, IWarningFlagTarget, ITypeFilterOwner, IPriorityOwner, INameOwner
{
	/// <summary>
	/// Both logistics services must be present, otherwise this throws. The type filter is created
	/// anew on every injection, so it must exist before deserialization writes into it.
	/// </summary>
	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		if (injectionFastPath.logisticsStatusUtil == null)
		{
			throw new NullReferenceException("injectionFastPath.logisticsStatusUtil");
		}
		this.statusUtil = injectionFastPath.logisticsStatusUtil;
		if (injectionFastPath.logisticsJobManager == null)
		{
			throw new NullReferenceException("injectionFastPath.logisticsJobManager");
		}
		this.logisticsJobManager = injectionFastPath.logisticsJobManager;
		this.typeFilter = new ObjectTypeFilter();
		this.typeFilter.InjectFrom(injectionFastPath);
	}

	public string GetName()
	{
		if (this == null || base.gameObject == null)
		{
			return "";
		}
		// On first call a missing givenname is filled in with the GameObject's name and stored in
		// the meta.
		MetaInfo metaInfo = base.gameObject.Meta();
		if (metaInfo.givenname == null)
		{
			metaInfo.givenname = base.gameObject.name;
		}
		return metaInfo.givenname ?? base.gameObject.name;
	}

	public void UpdateName(string newName)
	{
		if (this != null && base.gameObject != null && base.gameObject.HasMeta())
		{
			base.gameObject.Meta().givenname = newName;
		}
	}

	public float FillState()
	{
		// An empty storage reports 1, as if full. Otherwise this is the share of tiles holding at
		// least one item: 4 tiles with 1 occupied gives 0.25.
		if (!this.storage.allTiles.Any<Tile>())
		{
			return 1f;
		}
		return this.storage.allTiles.Average((Tile t) => (t == null || !t.itemsOnTile.Any<GameObject>()) ? 0f : 1f);
	}

	public int GetPriority()
	{
		return this.priority;
	}

	public void SetPriority(int val)
	{
		this.priority = val;
	}

	private void Start()
	{
		if (this != null && this.givenname == "?" && base.gameObject != null && this.objectType != null)
		{
			this.givenname = base.gameObject.name.Replace(this.objectType.name, this.objectType.localizedName);
		}
	}

	public virtual Type BaseType()
	{
		return typeof(DepotStorageCC);
	}

	public bool CanRequestFromLogisticsSystem()
	{
		return true;
	}

	public bool RequestingFromLogisticsSystem()
	{
		return this.UseTypeFilterToRequest;
	}

	public void ToggleRequestingFromLogisticsSystem()
	{
		this.UseTypeFilterToRequest = !this.UseTypeFilterToRequest;
	}

	[ItemNotNull]
	public IEnumerable<Tile> GetTiles()
	{
		return this.storage.allTiles;
	}

	public ObjectTypeFilter GetTypeFilter()
	{
		return this.typeFilter;
	}

	public virtual string GetTypeFilterText([NotNull] ObjectType otype)
	{
		if (otype == null)
		{
			throw new ArgumentNullException("otype");
		}
		int storedAmount = this.GetStoredAmount(otype);
		if (storedAmount != 0)
		{
			return storedAmount.ToString();
		}
		return " ";
	}

	private int GetStoredAmount([NotNull] ObjectType otype)
	{
		return this.storage.StoredItems().Count((GameObject i) => i != null && i.HasMeta() && i.GetObjectType() == otype);
	}

	public IEnumerable<ObjectType> RequestedTypes()
	{
		return this.typeFilter.acceptedtypes;
	}

	public virtual Tile AvailableTileForLogisticsSystem(GameObject go, ILogisticsClient logisticsClient)
	{
		if (this == null || go == null)
		{
			return null;
		}
		if (!base.enabled)
		{
			return null;
		}
		if (!go.HasMeta())
		{
			UnityEngine.Debug.LogException(new Exception(string.Format("Missing meta for {0}", go)));
			return null;
		}
		// Free tiles are looked up with ignoreFilter true, so the type filter does not limit what
		// the logistics system may deliver here.
		IEnumerable<Tile> freeTiles = this.GetFreeTiles(go.GetObjectType(), true, false);
		if (!freeTiles.Any<Tile>())
		{
			return null;
		}
		// A free tile already reserved by this client is reused before any quota check.
		if (freeTiles.Any((Tile t) => t != null && t.logisticsTarget == logisticsClient))
		{
			return freeTiles.FirstOrDefault((Tile t) => t != null && t.logisticsTarget == logisticsClient);
		}
		// A new tile is handed out only while the client holds fewer than
		// TileLimitPerLogisticsTarget tiles in the whole storage.
		if (this.storage.allTiles.Count((Tile t) => t != null && t.logisticsTarget == logisticsClient) < this.TileLimitPerLogisticsTarget)
		{
			return freeTiles.FirstOrDefault<Tile>();
		}
		return null;
	}

	public int TileLimitPerLogisticsTarget
	{
		get
		{
			// Splits the tiles evenly across recipients, rounding up. Six tiles and three
			// recipients allow 2 tiles each.
			return Mathf.CeilToInt((float)this.storage.allTiles.Count / (float)this.Recipients);
		}
	}

	public int Recipients
	{
		get
		{
			// Counts one recipient for a non-empty type filter plus each logistics target, with a
			// minimum of 1. An empty filter and no targets give 1.
			return Mathf.Max(1, ((!this.typeFilter.acceptedtypes.Any<ObjectType>()) ? 0 : 1) + this.logisticsTargets.Count);
		}
	}

	public IEnumerable<Tile> GetFreeTiles(ObjectType otype, bool ignoreFilter = false, bool ignoreHarbourReservation = false)
	{
		if (this == null || !base.enabled)
		{
			return new List<Tile>();
		}
		// A non-null type rejected by the filter yields no tiles unless ignoreFilter is set.
		// Hopper tiles are never returned.
		if (otype != null && !ignoreFilter && !this.typeFilter.AcceptsType(otype))
		{
			return new List<Tile>();
		}
		return (from t in this.storage.allTiles
		where t != null && t.hopper == null && t.CanTakeOneMoreOf(otype, false)
		select t).ToList<Tile>();
	}

	public List<ILogisticsClient> GetLogisticsTargets()
	{
		return this.logisticsTargets;
	}

	public IEnumerable<GameObject> ProvidedItems()
	{
		if (this.storage == null)
		{
			throw new NullReferenceException("storage");
		}
		if (this.storage.allTiles == null)
		{
			throw new NullReferenceException("storage.allTiles");
		}
		// Items on hopper tiles are excluded. The query is lazy and flattens every tile's items.
		return from e in this.storage.allTiles.Except(this.hoppers.Tiles)
		where e != null
		select e.itemsOnTile into t
		from i in t
		select i;
	}

	public bool WantsToHave([NotNull] ObjectType _type, bool logisticsSystem)
	{
		return this.CanTakeMoreOf(_type, logisticsSystem);
	}

	public bool CanTakeMoreOf(ObjectType _type, bool logisticsSystem)
	{
		// True if the depot is enabled and built, and either its own filter accepts the type or
		// any exit hopper's filter accepts it. Its own filter counts for logistics requests only
		// while UseTypeFilterToRequest is on.
		return this != null && base.gameObject != null && base.enabled && this.built && (this.typeFilter.AcceptsType(_type) && (this.UseTypeFilterToRequest || !logisticsSystem) || this.hoppers.ExitHoppers.Any((ExitHopperCC h) => h != null && h.typeFilter.AcceptsType(_type)));
	}

	public bool WantsToHaveAnything()
	{
		return base.enabled && this.built && ((this.typeFilter.acceptedtypes.Any<ObjectType>() && this.UseTypeFilterToRequest) || this.hoppers.ExitHoppers.Any((ExitHopperCC h) => h != null && h.typeFilter.acceptedtypes.Any<ObjectType>()));
	}

	public virtual string GetGameObjectName()
	{
		if (this != null && base.gameObject != null)
		{
			return base.gameObject.name;
		}
		return null;
	}

	public Transform GetTransform()
	{
		if (this == null)
		{
			return null;
		}
		return base.transform;
	}

	[CanBeNull]
	protected override Depot.AbstractCraneJob CreateJob()
	{
		// Relay jobs take precedence over exit jobs, and exit jobs over entry jobs. The first job
		// that is not null is returned.
		return this.GenerateRelayJob(0f, 0f) ?? this.GenerateExitJob(0f, 0f) ?? this.GenerateEntryJob();
	}

	public override ValueTuple<bool, string> Warning()
	{
		return this.statusUtil.Warning(this, false);
	}

	public virtual void OnDestroy()
	{
		this.logisticsJobManager.ProcessDestruction(this);
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		SerializationUtil.ComponentListToString(this.logisticsTargets, ref this._logisticsTargets);
		this._typefilter = JsonUtility.ToJson(this.typeFilter);
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		// The saved filter JSON is written into the instance made in InjectFrom, so injection must
		// happen first.
		if (!string.IsNullOrEmpty(this._typefilter))
		{
			JsonUtility.FromJsonOverwrite(this._typefilter, this.typeFilter);
		}
		if (this._logisticsTargets != null)
		{
			List<ILogisticsClient> list = new List<ILogisticsClient>();
			SerializationUtil.StringToComponentList<ILogisticsClient>(this._logisticsTargets, ref list, false);
			if (list == null)
			{
				throw new NullReferenceException("temp");
			}
			foreach (ILogisticsClient item in list)
			{
				// Restored targets are merged without duplicates, so targets already in the list
				// are kept.
				if (!this.logisticsTargets.Contains(item))
				{
					this.logisticsTargets.Add(item);
				}
			}
		}
	}

	[NotNull]
	[NonSerialized]
	[ItemCanBeNull]
	public List<ILogisticsClient> logisticsTargets = new List<ILogisticsClient>();

	[NonSerialized]
	[NotNull]
	public ObjectTypeFilter typeFilter;

	/// <summary>
	/// Read by RequestingFromLogisticsSystem, changed by ToggleRequestingFromLogisticsSystem, and
	/// checked in CanTakeMoreOf and WantsToHaveAnything.
	/// </summary>
	public bool UseTypeFilterToRequest = true;

	[NotNull]
	public string givenname = "?";

	public int priority = 2;

	[NotNull]
	private LogisticsSystemStatusUtil statusUtil;

	[NotNull]
	private LogisticsJobManager logisticsJobManager;

	public bool ForbidUsage;

	[UnityEngine.SerializeField]
	private List<string> _logisticsTargets;

	[UnityEngine.SerializeField]
	private string _typefilter;
}
