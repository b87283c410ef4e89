/*
 * Reads and writes single objects as JSON text files through Unity's JsonUtility, logging each
 * path. Reading requires a class type and rejects a null result. Writing replaces the whole file.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public static class WorldExporterImporter
{
	[NotNull]
	public static T DeserializeFromFile<T>([NotNull] string fullfilename)
		where T : class
	{
		if (fullfilename == null)
			throw new ArgumentNullException(nameof(fullfilename));

		Debug.Log("Reading from " + fullfilename);
		// Reads the whole file into memory; a missing file surfaces as the exception from
		// File.ReadAllText.
		return JsonUtility.FromJson<T>(File.ReadAllText(fullfilename)).NN("fromJson");
	}

	public static void SerializeToFile<T>([NotNull] string fullfilename, [NotNull] T objectToSerialize)
	{
		if (fullfilename == null)
			throw new ArgumentNullException(nameof(fullfilename));

		if (objectToSerialize == null)
			throw new ArgumentNullException(nameof(objectToSerialize));

		Debug.Log("Saving to " + fullfilename);

		var xml = JsonUtility.ToJson(objectToSerialize);
		// WriteAllText creates the file or overwrites it, so no earlier content survives.
		File.WriteAllText(fullfilename, xml);
	}
}
