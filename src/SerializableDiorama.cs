/*
 * Captures a set of tiles as a diorama. Each tile becomes an SDTile holding its coordinates, its
 * type name and one "typeName,yRotation" string for every object standing on it. ToString writes
 * the tiles as JSON records joined by ';' inside a small XML wrapper. Deserialize splits a
 * ';'-joined JSON string back into SDTiles. Either Serialize or Deserialize must run before
 * ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class SerializableDiorama {
	[NotNull]
	readonly TagRepo tagRepo;

	public SDTile[]? serializedTiles;

	public SerializableDiorama([NotNull] TagRepo tagRepo) {
		this.tagRepo = tagRepo;
	}

	[NotNull]
	string SerializeObject([NotNull] GameObject go) {
		string prefabKey = go.GetObjectType().name;
		if(go.transform == null) {
			throw new NullReferenceException("go.transform");
		}

		// Yaw is rounded to whole degrees; for example, 89.6 becomes "90".
		string rotation = Mathf.RoundToInt(go.transform.rotation.eulerAngles.y).ToString();
		return prefabKey + "," + rotation;
	}

	[NotNull]
	SDTile Serialize([NotNull] Tile tile) {
		SDTile sdTile = new SDTile(tile.x, tile.y, tile.type.name);
		// Scans every known object for each tile, keeping those whose tile is this one.
		sdTile.stuff.AddRange(tagRepo.ALLTHEOBJECTS
			.Where(o => o != null && TileManager.Get(o) == tile)
			.Select(SerializeObject).NotNull());
		return sdTile;
	}

	public void Serialize([NotNull] IEnumerable<Tile> tiles) {
		if(tiles == null) {
			throw new ArgumentNullException(nameof(tiles));
		}

		serializedTiles =
			tiles.Select(Serialize).ToArray();
	}

	public void Deserialize([NotNull] string content) {
		if(content == null) {
			throw new ArgumentNullException(nameof(content));
		}

		serializedTiles =
			content.Split(';').Select(JsonUtility.FromJson<SDTile>).ToArray();
	}

	public override string ToString() {
		if(serializedTiles == null) {
			throw new NullReferenceException(nameof(serializedTiles));
		}

		string? content = serializedTiles.Select(JsonUtility.ToJson).Cat(";");
		string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
		             "<info>\n" +
		             "  <DioramaContentInfo>\n" +
		             "    <Content>" + content + "</Content>\n" +
		             "  </DioramaContentInfo>\n" +
		             "</info>\n";

		return xml;
	}

	[Serializable]
	public class SDTile {
		public int x;
		public int y;

		[NotNull]
		public string type;

		[NotNull]
		public List<string> stuff = new List<string>();

		public SDTile(int x, int y, [NotNull] string type) {
			if(type == null) {
				throw new ArgumentNullException(nameof(type));
			}

			this.x = x;
			this.y = y;
			this.type = type;
		}
	}
}
