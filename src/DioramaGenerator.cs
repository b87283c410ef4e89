/*
 * Builds a diorama from a randomly chosen stored layout. Tiles are created, overhangs are added
 * and meshes are combined, then each tile's listed objects are spawned and every grid cell is made
 * visible. Coordinates are shifted so the smallest x and y in the layout become 0, and objects
 * whose shifted point fails mapSize.PointValid are skipped. Initialize is a coroutine that spreads
 * this work over frames.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, 2, false)]
public class DioramaGenerator : MonoBehaviour
{
	[Inject]
	[NotNull]
	private ObjectFactory objectFactory;

	[Inject]
	[NotNull]
	private TileFactoryFromSerializedDiorama tileFactory;

	[Inject]
	[NotNull]
	private ObjectMeshCombinerStarter meshCombiner;

	[Inject]
	[NotNull]
	private OverhangFactory overhangFactory;

	[Inject]
	[NotNull]
	private DioramaRepo dioramaRepo;

	[Inject]
	[NotNull]
	private DiContainer diContainer;

	public List<ScriptableObject> RelevantAssets = new List<ScriptableObject>();

	[Inject]
	[NotNull]
	private MapSizeInfo mapSize;

	[Inject]
	[NotNull]
	private SignalBus signalBus;

	private void Update()
	{
		// Pressing F7 clears the world and rebuilds a new random diorama.
		if (Input.GetKeyDown("f7"))
		{
			signalBus.Fire<Signal.ClearWorldRequest>(null);
			StartCoroutine(Initialize());
		}
	}

	[NotNull]
	public IEnumerator Initialize()
	{
		yield return null;
		yield return null;
		// Null entries stay in the array but are skipped everywhere below; an array with no
		// non-null tile makes Min throw.
		SerializableDiorama.SDTile[] tiles = LoadDioramaFile().ToArray();
		int minX = tiles.Where((SerializableDiorama.SDTile e) => e != null).Select((SerializableDiorama.SDTile t) => t.x).Min();
		int minY = tiles.Where((SerializableDiorama.SDTile e) => e != null).Select((SerializableDiorama.SDTile t) => t.y).Min();
		IEnumerator taskExecuteCreateTiles = tileFactory.CreateTiles(tiles, minX, minY);
		// The nested enumerator is stepped by hand, one step per frame, and whatever it yields is
		// discarded.
		while (taskExecuteCreateTiles.MoveNext())
		{
			yield return null;
		}
		overhangFactory.CreateOverhangsForTiles();
		IEnumerator taskCombineMeshes = meshCombiner.StartAndWaitForCompletion();
		while (taskCombineMeshes.MoveNext())
		{
			yield return null;
		}
		yield return null;
		foreach (SerializableDiorama.SDTile tile in tiles.Where((SerializableDiorama.SDTile e) => e != null))
		{
			foreach (string entry in tile.stuff)
			{
				// Positions are shifted by the minimum, so with minX = 3 a tile at x = 5 lands at
				// column 2.
				if (mapSize.PointValid(tile.x - minX, tile.y - minY))
				{
					// An entry is a name, optionally followed by a comma and a number: "Tree,4"
					// gives the name Tree and parameter 4, and any further parts are ignored.
					string[] parts = entry.Split(',');
					string objectName = parts[0];
					int parameter = 0;
					if (parts.Length >= 2)
					{
						parameter = ExtensionMethods.ToInt(parts[1]);
					}
					// Plants are grown straight to 1000 without particles; objects without PlantCC
					// are left as created.
					objectFactory.Create(objectName, tile.x - minX, tile.y - minY, null, 0f, parameter).GetComponent<PlantCC>()?.Grow(1000, spawnParticles: false);
				}
			}
		}
		Tile[,] grid = TileManager.tiles;
		int maxX = grid.GetUpperBound(0);
		int maxY = grid.GetUpperBound(1);
		for (int x = grid.GetLowerBound(0); x <= maxX; x++)
		{
			for (int y = grid.GetLowerBound(1); y <= maxY; y++)
			{
				grid[x, y]?.MakeVisible();
			}
		}
	}

	[NotNull]
	private IEnumerable<SerializableDiorama.SDTile> LoadDioramaFile()
	{
		DioramaContentInfo dioramaContentInfo = dioramaRepo.GetRandomDiorama();
		Debug.Log("diorama name = " + dioramaContentInfo?.name);
		if (dioramaContentInfo == null)
		{
			throw new NullReferenceException("di");
		}
		SerializableDiorama serializableDiorama = diContainer.Instantiate<SerializableDiorama>() ?? throw new NullReferenceException("sd");
		string text = dioramaContentInfo.Content ?? throw new ArgumentNullException("diContent");
		serializableDiorama.Deserialize(text);
		SerializableDiorama.SDTile[] source = serializableDiorama.serializedTiles ?? throw new ArgumentNullException("sdSerializedTiles");
		return source;
	}
}
