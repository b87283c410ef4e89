/*
 * Collects every TaskGroupInfo from DataRepo's containers at construction. It offers views sorted
 * by priority, the subset that has tools, exact-name lookup, and Mod, which replaces a named
 * group. Each read of a view builds a new list, so later Mod changes show up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63, true)]
public class TaskGroupRepo
{
	private TaskGroupRepo([NotNull] DataRepo dataRepo)
	{
		TaskGroupInfo[] needs = (from dc in dataRepo.DataContainers where dc != null from need in dc.CIs<TaskGroupInfo>() select need).ToArray();
		this.taskgroups = needs;
	}
	[NotNull]
	public TaskGroupInfo[] taskgroups;
	[NotNull]
	[ItemNotNull]
	public IEnumerable<TaskGroupInfo> TaskGroupsByPriority => (from tg in taskgroups.Where((TaskGroupInfo t) => t != null)
															   orderby tg.Priority
															   select tg).ToList();
	[NotNull]
	[ItemNotNull]
	public IEnumerable<TaskGroupInfo> TaskGroupsWithTools => (from tg in taskgroups.Where((TaskGroupInfo t) => t != null && t.HasTool)
															  orderby tg.Priority
															  select tg).ToList();
	[NotNull]
	public TaskGroupInfo Get([NotNull] string s)
	{
		if (s == null)
		{
			throw new ArgumentNullException("s");
		}
		// The match is exact and case-sensitive. A missing name throws instead of returning null.
		TaskGroupInfo taskGroupInfo = taskgroups.FirstOrDefault((TaskGroupInfo t) => ((t != null) ? t.name : null) == s);
		if (taskGroupInfo == null)
		{
			throw new ArgumentException("Task Group [" + s + "] not found.");
		}
		return taskGroupInfo;
	}
	public void Mod([CanBeNull] TaskGroupInfo taskGroup, [CanBeNull] string name)
	{
		if (taskGroup == null || name == null)
		{
			return;
		}
		UnityEngine.Debug.Log("Modding need " + name);
		UnityEngine.Debug.Log($"taskgroups.Length = {taskgroups.Length}");
		TaskGroupInfo taskGroupInfo = taskgroups.FirstOrDefault((TaskGroupInfo n) => n != null && n.name == name);
		if (taskGroupInfo == null)
		{
			throw new NullReferenceException("needToReplace: " + name);
		}
		// Except also drops duplicates. The replacement is appended, but the sorted views reorder
		// by Priority anyway.
		List<TaskGroupInfo> list = taskgroups.Except(new TaskGroupInfo[] {  taskGroupInfo }).ToList();
		list.Add(taskGroup);
		taskgroups = list.ToArray();
		UnityEngine.Debug.Log($"taskgroups.Length after = {taskgroups.Length}");
	}
}
