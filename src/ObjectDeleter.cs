/*
 * For each name listed in the DeleteObjectsInfo entries, hides the matching object type from the
 * user and marks it not to spawn. It also removes any enemy camp component. A failure on one name
 * is logged as a warning, and the loop moves on to the next name.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63, false)]
public class ObjectDeleter
{
	public void Process([NotNull] IEnumerable<DeleteObjectsInfo> infos)
	{
		if (infos == null)
		{
			throw new NullReferenceException("infos");
		}
		foreach (DeleteObjectsInfo info in infos)
		{
			if (info != null && info.Types != null)
			{
				string[] types = info.Types;
				foreach (string type in types)
				{
					try
					{
						// Entries are trimmed, so " Rock" and "Rock" find the same type.
						ObjectType objectType = objectTypeRepo.Get(type.Trim());
						objectType.baseInfo.InvisibleToUser = true;
						objectType.modelInfo.DoNotSpawn = true;
						objectType.baseInfo.PreventSpawn = true;
						EnemyCampInfo enemyCampInfo = objectType.CI<EnemyCampInfo>();
						if (enemyCampInfo != null)
						{
							objectType.RemoveCI(enemyCampInfo);
						}
					}
					catch (Exception ex)
					{
						Debug.LogWarning($"Error removing {type}: {ex}");
					}
				}
			}
		}
	}
	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;
}
