/*
 * Loader step that waits fifteen frames, starts the icon generator, polls it once per frame until
 * it finishes, then refreshes the sprite sheet and marks itself loaded so later runs return at
 * once.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short) 7, false)]
public class LInGameIconGenerator : ILoader {
    [Inject] [NotNull] private InGameIconGenerator iconGenerator;
    private bool loaded;
    [Inject] [NotNull] private SpriteSheetUpdater spriteSheetUpdater;

    public int Priority() => 3;

    public string PhaseName() => "LoadingPhase.IconGeneration";

    public bool IsLoaded() => loaded;

    public IEnumerator Execute() {
        if (loaded) yield break;
        for (var i = 0; i < 15; i++) yield return null;

        iconGenerator.Initialize();

        while (!iconGenerator.Finished()) yield return null;
        spriteSheetUpdater.Update();
        loaded = true;
    }
}
