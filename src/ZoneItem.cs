/*
 * Serializable record of one zone: its names, zone type, output item names, tile positions, type
 * filter, optional plant and animal types, priority and two flags. Public fields are stored by
 * Unity serialization. The constructor copies every argument, then throws for a null name, type,
 * outputs, tiles or typefilter.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class ZoneItem
{
	[NotNull]
	[SerializeField]
	public string name;

	[CanBeNull]
	[SerializeField]
	public string planttype;

	[NotNull]
	[SerializeField]
	public List<string> outputs;

	[NotNull]
	[SerializeField]
	public List<Vector3> tiles;

	[NotNull]
	[SerializeField]
	public string type;

	public ZoneItem([NotNull] string name, [NotNull] string givenname, [NotNull] string type, [NotNull] List<string> outputs, [NotNull] List<Vector3> tiles, [NotNull] string typefilter, [CanBeNull] string planttype, [CanBeNull] string animaltype, int priority, bool reqfromlog, bool forbidUsage)
	{
		// Every assignment runs before the null checks, but a throw still discards the object, so
		// no partly built zone escapes.
		this.reqfromlog = reqfromlog;
		this.givenname = givenname;
		this.name = name;
		this.type = type;
		// The lists are stored as passed, not copied, so later changes by the caller show up in
		// this zone.
		this.outputs = outputs;
		this.tiles = tiles;
		this.priority = priority;
		this.typefilter = typefilter;
		this.planttype = planttype;
		this.animaltype = animaltype;
		this.forbidUsage = forbidUsage;

		if (name == null)
			throw new ArgumentNullException(nameof(name));
		if (type == null)
			throw new ArgumentNullException(nameof(type));
		if (outputs == null)
			throw new ArgumentNullException(nameof(outputs));
		if (tiles == null)
			throw new ArgumentNullException(nameof(tiles));
		if (typefilter == null)
			throw new ArgumentNullException(nameof(typefilter));
	}

	[CanBeNull]
	[SerializeField]
	public string animaltype;

	[CanBeNull]
	[SerializeField]
	public string givenname;

	[NotNull]
	[SerializeField]
	public string typefilter;

	/// <summary>
	/// Public without SerializeField, yet Unity still serializes it because public fields are saved
	/// by default.
	/// </summary>
	public int priority;

	public bool reqfromlog;

	public bool forbidUsage;
}
