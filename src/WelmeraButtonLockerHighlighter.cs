/*
 * Finds scene buttons by their Identifier to enable or highlight them. Both methods do nothing in
 * the fight scene.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Findet Buttons über ihren Identifier und setzt deren Status.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class WelmeraButtonLockerHighlighter
{
    [Inject] [NotNull] private ActiveSceneType sceneType;

    public void SetButtonEnabled([NotNull] string id, bool enabled)
    {
        if (id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }

        // Fight scenes skip every button lookup.
        if (this.sceneType == ActiveSceneType.Fight)
        {
            return;
        }

        // Unity's FindObjectsOfType returns only active objects, so a button on an inactive object
        // is not found.
        var allSceneButtons = UnityEngine.Object.FindObjectsOfType<WelmeraButton>();

        // SingleOrDefault throws if two buttons share the identifier, so identifiers must be
        // unique among active buttons. The Equals(null) check drops destroyed Unity objects. A
        // missing button is ignored here without any log entry.
        var b = allSceneButtons?.Where(e => e != null && !e.Equals(null)).SingleOrDefault(x => x.Identifier == id);
        if (b != null)
        {
            b.SetButtonEnabled(enabled);
        }
    }

    public void SetButtonHighlighted([NotNull] string id, bool highlighted)
    {
        if (id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }

        if (this.sceneType == ActiveSceneType.Fight)
        {
            return;
        }

        var allSceneButtons = UnityEngine.Object.FindObjectsOfType<WelmeraButton>();

        var b = allSceneButtons
            ?.Where(e => e != null && !e.Equals(null))
            .SingleOrDefault(x => x.Identifier == id);
        if (b != null)
        {
            b.SetButtonHighlighted(highlighted);
        }
        else
        {
            // Unlike SetButtonEnabled, a missing button is logged as an exception, but the method
            // does not throw.
            Debug.LogException(new Exception("Button for id " + id + " not found."));
        }
    }
}
