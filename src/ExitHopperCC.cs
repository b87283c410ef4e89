/*
 * Exit hopper of a depot with its own type filter. The filter is saved as JSON and written back
 * into a fresh filter after loading. It can also list the logistics clients reached by conveyor
 * from its tile.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class ExitHopperCC : AbstractHopper, ITypeFilterOwner
{
	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		this.typeFilter = new ObjectTypeFilter();
		this.typeFilter.InjectFrom(injectionFastPath);
		// Throws if the connection finder was not injected. The type filter is recreated before
		// it, so deserialization must follow injection.
		this.logisticsConveyorConnectionFinder = (injectionFastPath.logisticsConveyorConnectionFinder ?? throw new Exception("logisticsConveyorConnectionFinder"));
	}

	public ObjectTypeFilter GetTypeFilter()
	{
		return this.typeFilter;
	}

	public string GetTypeFilterText([CanBeNull] ObjectType a)
	{
		// Always returns an empty string, so no text is shown for any type.
		return "";
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		this._typefilter = JsonUtility.ToJson(this.typeFilter);
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		JsonUtility.FromJsonOverwrite(this._typefilter, this.typeFilter);
	}

	[NotNull]
	public List<ILogisticsClient> ConnectedLogisticsClients()
	{
		// Looks up clients from this hopper's tile through the injected connection finder.
		return this.logisticsConveyorConnectionFinder.ConnectedLogisticsClients(ExtGameObject.GetTile(this));
	}

	[UnityEngine.SerializeField]
	private string _typefilter;

	[NonSerialized]
	[NotNull]
	public ObjectTypeFilter typeFilter;

	[NonSerialized]
	[NotNull]
	public LogisticsConveyorConnectionFinder logisticsConveyorConnectionFinder;
}
