/*
 * Gathers every loaded DataInfo and records which mod collection supplied it, with null for ones
 * from the asset loader. Load runs on injection and feeds each asset through Add.
 * ProcessAfterModsAreLoaded applies the DeleteObjectsInfo entries from all containers, so it must
 * run after mod containers are added. It then loads custom music if that optional repo is bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63, true)]
public class DataRepo
{
	[NotNull]
	public readonly List<DataInfo> DataContainers = new List<DataInfo>();
	[NotNull]
	public readonly Dictionary<DataInfo, UserModInfoCollection> Sources = new Dictionary<DataInfo, UserModInfoCollection>();
	[Inject]
	[NotNull]
	private BuildingCategoryRepo buildingCategoryRepo;
	[InjectOptional]
	private CustomMusicRepo customMusicRepo;
	[Inject]
	[NotNull]
	private AssetLoader assetLoader;
	[Inject]
	[NotNull]
	private ObjectDeleter objectDeleter;
	[Inject]
	private void Load()
	{
		assetLoader.LoadAll<DataInfo>(delegate(DataInfo x)
		{
			Add(x, null);
		});
	}
	/// <summary>
	/// Null containers are ignored. A container already in Sources makes Sources.Add throw. Each
	/// successful add triggers a building category recalculation.
	/// </summary>
	public void Add([CanBeNull] DataInfo x, [CanBeNull] UserModInfoCollection umic)
	{
		if (x == null)
		{
			return;
		}
		DataContainers.Add(x);
		Sources.Add(x, umic);
		if (buildingCategoryRepo != null)
		{
			buildingCategoryRepo.Recalc();
		}
	}
	public void ProcessAfterModsAreLoaded()
	{
		// Null containers are skipped. The query is lazy, so it is evaluated inside
		// objectDeleter.Process.
		IEnumerable<DeleteObjectsInfo> infos = DataContainers.Where((DataInfo dc) => dc != null).SelectMany((DataInfo dc) => dc.CIs<DeleteObjectsInfo>());
		objectDeleter.Process(infos);
		if (customMusicRepo != null)
		{
			customMusicRepo.LoadMusic();
		}
	}
}
