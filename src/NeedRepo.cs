/*
 * Holds every NeedType from DataRepo's containers, gathered once at construction. Get finds a need
 * by name, ignoring case. Mod swaps the entry with a given name for a replacement.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using System.Collections.Generic;
using UnityEngine;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63, true)]
public class NeedRepo
{
	[NotNull]
	[ItemNotNull]
	public NeedType[] Needs;
	[Inject]
	private NeedRepo([NotNull] DataRepo dataRepo)
	{
		Needs = (from dc in dataRepo.DataContainers
				 where dc != null
				 from need in dc.CIs<NeedType>()
				 select need).ToArray();
	}
	[NotNull]
	public NeedType Get([NotNull] string name)
	{
		// Single throws if no need, or more than one need, matches the name case-insensitively.
		return Needs.Single((NeedType n) => n.name.ToLower().Equals(name.ToLower())).NN("?");
	}
	public void Mod([CanBeNull] NeedType needType, [CanBeNull] string name)
	{
		if (needType == null || name == null)
		{
			return;
		}
		Debug.Log("Modding need " + name);
		NeedType needType2 = Needs.FirstOrDefault((NeedType n) => n.name == name);
		// Here the name must match exactly, case included, unlike in Get.
		if (needType2 == null)
		{
			throw new NullReferenceException("needToReplace: " + name);
		}
		// Except also drops duplicate entries. The replacement is appended, so it moves to the end
		// of Needs.
		List<NeedType> list = Needs.Except(new NeedType[] {  needType2 }).ToList();
		list.Add(needType);
		Debug.Log($"needType.changePerMinute = {needType.changePerMinute}");
		Needs = list.ToArray();
	}
}
