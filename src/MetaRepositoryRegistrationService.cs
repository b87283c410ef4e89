/*
 * Registration writes both MetaRepository tables at once, and duplicates are logged rather than
 * thrown.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Every single object in the world gets regsitered in <see cref="MetaRepository"/> here.
/// </summary>
[Bind]
public class MetaRepositoryRegistrationService
{
	public void Register([NotNull] GameObject go, [NotNull] ObjectType type, Faction faction, int variation)
	{
		if (go == null)
			throw new ArgumentNullException(nameof(go));
		if (type == null)
			throw new ArgumentNullException(nameof(type));
		// Faction is set only when the object is new to Dict; a repeat registration keeps the
		// first MetaInfo and faction.
		if (!MetaRepository.Dict.ContainsKey(go))
		{
			MetaRepository.Dict.Add(go, new MetaInfo(go.name, type, variation));
			go.SetFaction(faction);
		}
		else
		{
			Debug.LogException(new Exception("!Dict.ContainsKey(" + go.name + ")"));
		}
		// Names act as unique keys: a second object with the same name is not stored, so GoDict
		// keeps pointing at the first.
		if (!MetaRepository.GoDict.ContainsKey(go.name))
		{
			MetaRepository.GoDict.Add(go.name, go);
		}
		else
		{
			Debug.LogException(new Exception("GoDict.ContainsKey(" + go.name + ")"));
		}
	}

	public void UnRegister([NotNull] GameObject go)
	{
		if (go == null)
			throw new ArgumentNullException(nameof(go));
		if (MetaRepository.Dict.ContainsKey(go))
			MetaRepository.Dict.Remove(go);
		// Removal by name drops whichever object currently holds that name.
		if (MetaRepository.GoDict.ContainsKey(go.name))
			MetaRepository.GoDict.Remove(go.name);
	}

	public void AssertEmpty()
	{
	}
}
