/*
 * Holds per-object metadata: its type, faction, display name, mining state and prefab variation.
 * Prefabs are fetched once on first access and cached, and Icon falls back to the shared "Empty"
 * icon instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class MetaInfo
{
	[NotNull] public readonly ObjectType type;
	public Faction faction { get; private set; } = Faction.Neutral;
	[NotNull] public string givenname;
	public string SpawnOnMine;
	public List<string> mineableContentLeft;
	public bool randomMineableContent;
	public List<GameObject> additionalSpawns;
	public int prefabNum;

	private VoxTemplate[] _Prefabs;

	public VoxTemplate[] Prefabs
	{
		get
		{
			// Each prefab is checked via ObjectMaterialCombiner.CheckPresent only on this first
			// load; later reads return the cached array.
			if (_Prefabs == null)
			{
				_Prefabs = type.modelInfo.GetPrefabs(prefabNum);
				if (_Prefabs == null)
					throw new NullReferenceException(nameof(_Prefabs));
				foreach (var p in _Prefabs)
				{
					if (p == null)
						throw new NullReferenceException(nameof(p));
					ObjectMaterialCombiner.CheckPresent(p);
				}
			}
			return _Prefabs;
		}
	}

	[NotNull]
	public Texture2D Icon
	{
		get
		{
			try
			{
				// The icon comes from the last prefab of the variation; a missing prefab or icon
				// is logged and replaced by the "Empty" icon below.
				var voxTemplate = type.modelInfo.GetPrefabs(prefabNum).Last();
				if (voxTemplate == null)
					throw new ArgumentNullException(nameof(voxTemplate));
				var voxTemplateIcon = voxTemplate.icon;
				if (voxTemplateIcon == null)
				{
					throw new ArgumentNullException($"voxTemplateIcon for {givenname} {type.name} {prefabNum} {voxTemplate.GetHashCode()}");
				}
				return voxTemplateIcon;
			}
			catch (Exception e)
			{
				Debug.LogException(new Exception($"Error getting icon for {givenname} prefabnum {prefabNum}", e));
			}

			return IconTextureBuffer.Get("Empty") ?? throw new Exception("Empty icon is null");
		}
	}

	/// <param name="__name">Full name of the prefab</param>
	/// <param name="_type">Type</param>
	/// <param name="_prefabnum">Prefab variation</param>
	public MetaInfo([NotNull] string __name, [NotNull] ObjectType _type, int _prefabnum)
	{
		if (__name == null)
			throw new ArgumentNullException(nameof(__name));
		if (_type == null)
			throw new ArgumentNullException(nameof(_type));
		type = _type;
		prefabNum = _prefabnum;

		try
		{
			// The display name joins the localized type name with the second space-separated part
			// of the full name, so "Tree 7" gives localizedName + " 7". A name without a space
			// throws on index 1 and falls back to the full name.
			var name2 = __name.Split(' ')[1];
			givenname = _type.localizedName + " " + name2;
		}
		catch (Exception)
		{
			givenname = __name;
		}

		mineableContentLeft = null;
		SpawnOnMine = null;
		_Prefabs = null;
	}

	public void SetFaction(Faction faction1)
	{
		faction = faction1;
	}

	public override string ToString()
	{
		return type + ", " + faction;
	}
}
