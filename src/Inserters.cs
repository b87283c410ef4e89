/*
 * Defines inserter settings and the filtering variant of the inserter. InserterInfo holds the part
 * prefabs, offsets, grab and drop spots, arm angles and durations, and produces InserterCC, while
 * FilterInserterInfo produces FilterInserterCC. FilterInserterCC narrows the base inserter's
 * candidate items to those whose object type its ObjectTypeFilter accepts. It carries the filter
 * through Unity serialization as a JSON string, reports no logistics requests and returns empty
 * filter text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;

/// <summary>
/// Filter Inserter behavior.
/// </summary>
[DocumentationAttribute("Filter Inserter behavior.", DocumentationAttribute.EInfoType.Building)]
public class FilterInserterInfo : InserterInfo {
	public override Type InstantiationType => typeof(FilterInserterCC);
}

[Serializable]
public class FilterInserterCC : InserterCC, ITypeFilterOwner {

	/// <summary>
	/// This field is not serialized directly; _typefilter carries its JSON form.
	/// </summary>
	[NonSerialized, NotNull]
	public ObjectTypeFilter typeFilter;

	/// <summary>
	/// This flag is serialized with the inserter, so a loaded filter is not reset to accept all
	/// types on the next Start.
	/// </summary>
	public bool inited;

	[SerializeField]
	private string _typefilter;

	public override void InjectFrom(InjectionFastPath injectionFastPath) {
		base.InjectFrom(injectionFastPath);

		// An existing filter, such as one rebuilt by OnAfterDeserialize, is kept so its accepted
		// types survive injection.
		if (typeFilter == null) {
			typeFilter = new ObjectTypeFilter();
		}
		typeFilter.InjectFrom(injectionFastPath);
	}

	public override void Start()
	{
		base.Start();
		if (!inited)
		{
			inited = true;
			// A newly placed filter inserter starts out accepting every type.
			typeFilter.SetAllToAccepted();
		}
	}

	protected override IEnumerable<GameObject> ItemsWeAreInterestedIn() {
		var itemsWeAreInterestedIn = base.ItemsWeAreInterestedIn();
		if (itemsWeAreInterestedIn == null) throw new NullReferenceException(nameof(itemsWeAreInterestedIn));
		// Where is lazy, so the filter is checked each time the result is enumerated and filter
		// changes apply on the next pass.
		return itemsWeAreInterestedIn.Where(MatchesType);
	}

	private bool MatchesType([CanBeNull]GameObject arg) {
		if(typeFilter == null) throw new NullReferenceException(nameof(typeFilter));
		if(typeFilter.acceptedtypes == null) throw new NullReferenceException("typeFilter.acceptedtypes");
		if (arg == null) return false;
		// Objects without meta are rejected before GetObjectType is asked for their type.
		if (!arg.HasMeta()) {
			return false;
		}

		var type = arg.GetObjectType();
		if (typeFilter.AcceptsType(type)) {
			return true;
		}

		return false;
	}

	public ObjectTypeFilter GetTypeFilter() {
		return typeFilter;
	}

	[NotNull]
	public string GetTypeFilterText([CanBeNull]ObjectType a) {
		return "";
	}

	public bool CanRequestFromLogisticsSystem()
    {
		return false;
    }

	public bool RequestingFromLogisticsSystem()
    {
		return false;
    }

	public void ToggleRequestingFromLogisticsSystem()
    {
    }

	public override void OnBeforeSerialize() {
		base.OnBeforeSerialize();
		// Unity serializes only _typefilter, so the filter is written into it as JSON just before
		// serialization.
		_typefilter = JsonUtility.ToJson(typeFilter);
	}

	public override void OnAfterDeserialize() {
		base.OnAfterDeserialize();
		if (typeFilter == null) {
			typeFilter = new ObjectTypeFilter();
		}
		// FromJsonOverwrite fills the existing or newly created filter in place rather than
		// replacing the object.
		JsonUtility.FromJsonOverwrite(_typefilter, typeFilter);
	}
}

/// <summary>
/// Inserter behavior.
/// </summary>
[Serializable]
[DocumentationAttribute("Inserter behavior.", DocumentationAttribute.EInfoType.Building)]
public class InserterInfo : BuildingInfo {

    [DocumentationAttribute("Position offset of inserter part 1 (base)")]
    public float Part1Offset = .375f;
    [DocumentationAttribute("Position offset of inserter part 2 (arm)")]
    public float Part2Offset = .575f / 0.6f;

    [DocumentationAttribute("Relative position of from where to grab items.")]
    public Vector3 InputSpot;
    [DocumentationAttribute("Relative position of to where to deliver items.")]
    public Vector3 OutputSpot;

    [DocumentationAttribute("Type name of inserter part 1 (base)")] 
    public string Part1Prefab;
    [DocumentationAttribute("Type name of inserter part 2 (arm)")]
    public string Part2Prefab;

    [DocumentationAttribute("At what angle does the arm extend per cycle?")]
    public float AngleExtentPickup;
    [DocumentationAttribute("At what angle does the arm extend per cycle?")]
    public float AngleExtentDrop;

    [DocumentationAttribute("Time to deliver from - to.")]
    public float TransportDurationFull;
    [DocumentationAttribute("Time to deliver from - middle or middle - to.")]
    public float TransportDurationHalf;

    #region implemented abstract members of BuildingInfo
    public override Type InstantiationType {
        get {
            return typeof(InserterCC);
        }
    }

    #endregion

}
