/*
 * Serializes exactly 64 tiles into a SerializableDiorama, writes its string form to the file named
 * by PathLibrary.GetDioramaName and reports the saved path through Signal.EventHappened. Any other
 * tile count only produces a message.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

/// <summary>
/// Reads and serializes a tile stack, and writes the string representation to file.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true)]
public class DioramaCapturer
{
    [Inject, NotNull]
    private PathLibrary pathLibrary;

    [Inject, NotNull]
    private DiContainer diContainer;

    [Inject, NotNull]
    private SignalBus signalBus;

    public void Capture([NotNull] IEnumerable<Tile> tiles)
    {
        // Count() enumerates the sequence once, and ToList below enumerates it again.
        if (tiles.Count() != 8 * 8)
        {
            signalBus.Fire(new Signal.EventHappened("Diorama needs to be of size 8x8."));
            return;
        }

        var tilesList = tiles.ToList();

        if (!tilesList.Any())
        {
            throw new Exception("tiles.Count() = 0");
        }

        // Created through the container so its injected dependencies are filled in.
        var rep = diContainer.Instantiate<SerializableDiorama>();

        rep.Serialize(tilesList);

        var dioramaName = pathLibrary.GetDioramaName();

        Debug.Log("stringrep = " + rep);
        File.WriteAllText(dioramaName, rep.ToString());
        // A soft hyphen after each slash lets the long path wrap in the message.
        signalBus.Fire(new Signal.EventHappened("Diorama saved to " + dioramaName.Replace("/", "/\u00AD") + "."));
    }
}
