/*
 * Keeps a building stocked with up to its type's ZeppelinCount zeppelins. OnFinalize spawns one at
 * once and registers CheckAndSpawn with everyFifthSecondManager, and each call creates at most one
 * zeppelin and links it back to this factory as its depot. The zeppelin list is destroyed along
 * with the factory and is saved and restored as a list of strings.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

[System.Serializable]
public class ZeppelinFactoryCC :
	BuildingCC<ZeppelinDepotInfo>,
	IFinalizationCallbackReceiver,
	IDeconstructable
{
	[NotNull] public List<GameObject> zeppelins = new List<GameObject>();

	[Inject] [NotNull] private ObjectFactory objectFactory;

	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

	[Inject] [NotNull] private EveryFifthSecondManager everyFifthSecondManager;

	/// <summary>
	/// Fills the same dependencies from the fast path instead of relying on the Inject attributes.
	/// </summary>
	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		objectFactory = injectionFastPath.objectFactory;
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
	}

	public void OnFinalize()
	{
		CheckAndSpawn();
		everyFifthSecondManager.Register(CheckAndSpawn, gameObject, "ZeppelinFactoryCC.CheckAndSpawn");
	}

	private void CheckAndSpawn()
	{
		// Skipped while a save is loading, so no new zeppelins are created before the saved ones
		// are read back into the list. Example: with ZeppelinCount 3, the OnFinalize call and two
		// later callbacks fill the factory.
		if (this != null && gameObject != null && zeppelins.Count < type.ZeppelinCount &&
			!SerializableRepresentationOfGameState.loading)
		{
			var zeppelin = objectFactory.Create(objectTypeRepo.Get(type.ZeppelinType), gameObject);
			var zeppelinCc = zeppelin.GetComponent<ZeppelinCC>();
			// The spawned object must carry a ZeppelinCC, or this throws.
			if (zeppelinCc == null) throw new ArgumentNullException("zeppelinCc");
			zeppelinCc.depot = this;
			zeppelins.Add(zeppelin);
		}
	}

	private void OnDestroy()
	{
		foreach (var v in zeppelins) objectDestroyer.Destroy(v);
	}

	[UnityEngine.SerializeField] private List<string> _zeppelins;

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		SerializationUtil.GameObjectListToString(zeppelins, ref _zeppelins);
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		// Restored in the delayed pass, after the saved objects exist.
		if (_zeppelins != null) SerializationUtil.StringToGameObjectList(_zeppelins, zeppelins);
	}
}
