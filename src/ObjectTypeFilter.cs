/*
 * Keeps the set of object types that an owner accepts, edited with toggles and bulk accept-all or
 * refuse-all calls and queried by item or type. The live list of ObjectType references is not
 * serialized. Before saving it is turned into a list of type names, and after loading each name is
 * resolved back through the injected repository, with non-item types dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Bind(Bind.From.New, Bind.As.Transient, true, null, null, (short)63, false)]
public class ObjectTypeFilter : ISerializationCallbackReceiver
{

	[NonSerialized]
	[NotNull]
	public List<ObjectType> acceptedtypes = new List<ObjectType>();

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private ItemTypes itemTypes;

	public void InjectFrom([NotNull] InjectionFastPath injectionFastPath)
	{
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		itemTypes = injectionFastPath.itemTypes;
	}

	public bool AcceptsItem([NotNull] GameObject item)
	{
		return AcceptsType(item.GetObjectType());
	}

	public bool AcceptsType([NotNull] ObjectType type)
	{
		if (type == null)
		{
			throw new ArgumentNullException("type");
		}
		return this.acceptedtypes.Contains(type);
	}

	public void SetAllToAccepted()
	{
		this.acceptedtypes.Clear();
		if (itemTypes.Contains(null))
		{
			throw new Exception("Assertion failed: itemTypes.Contains(null");
		}
		foreach (ObjectType item in itemTypes)
		{
			this.acceptedtypes.Add(item);
		}
	}

	public void SetAllToRefused()
	{
		this.acceptedtypes.Clear();
	}

	public void ToggleType([NotNull] ObjectType t)
	{
		if (t == null)
		{
			throw new ArgumentNullException("t");
		}
		// Toggling adds the type if absent and removes it if present, with no item check, unlike
		// AddType.
		if (this.acceptedtypes.Contains(t))
		{
			this.acceptedtypes.Remove(t);
			return;
		}
		this.acceptedtypes.Add(t);
	}

	public void AddType([NotNull] ObjectType objectType)
	{
		if (objectType == null)
		{
			throw new ArgumentNullException(nameof(objectType));
		}
		// Non-item types are only logged as a warning and are left out of the filter.
		if (!objectType.IsItem)
		{
			Debug.LogWarning(new ArgumentException($"{objectType} is no item."));
			return;
		}
		this.acceptedtypes.SafeAdd(objectType);
	}

	[SerializeField]
	private List<string> _acceptedtypes;

	public void OnBeforeSerialize()
	{
		if (this.acceptedtypes == null)
		{
			throw new NullReferenceException("acceptedtypes");
		}
		// Null entries are skipped, so the saved list holds only names.
		this._acceptedtypes = (from t in this.acceptedtypes
							   where t != null
							   select t into x
							   select x.name).ToList<string>();
	}

	public void OnAfterDeserialize()
	{
		// Injection has to run first because the name lookup below needs objectTypeRepo.
		ExtInjection.Inject(this);
		this.acceptedtypes.Clear();
		if (this._acceptedtypes != null)
		{
			this.acceptedtypes.Clear();
			for (int i = 0; i < this._acceptedtypes.Count; i++)
			{
				if (this._acceptedtypes[i] == null)
				{
					Debug.LogException(new Exception("_acceptedtypes[i]"));
					// A null name stops the whole restore, so names after it in the list are not
					// loaded.
					return;
				}
				try
				{
					ObjectType objectType = this.objectTypeRepo.Get(this._acceptedtypes[i]);
					if (!objectType.IsItem)
					{
						Debug.LogWarning($"{objectType} {this._acceptedtypes[i]} is no item.");
					}
					else
					{
						this.acceptedtypes.Add(objectType);
					}
				}
				catch (Exception e)
				{
					// A failed lookup skips only that one name, and the remaining names still
					// load.
					Debug.LogException(new Exception("Error deserializing type", e));
				}
			}
		}
	}
}
