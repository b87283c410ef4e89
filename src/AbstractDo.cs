using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

///<summary>Implementation needs to be registered in Factory</summary>
public abstract class AbstractDo {
    [Inject] [NotNull] protected TagRepo tagRepo;
    [Inject] [NotNull] protected InputManager inputManager;
    [Inject] [NotNull] protected InputUtil inputUtil;
    [Inject] [NotNull] protected SignalBus signalBus;
    [Inject] [NotNull] protected CursorRepo cursorRepo;
    [Inject] [NotNull] protected Localization localization;
    [Inject] [NotNull] protected ZoneBuildingSizePreview sizePreview;
    [InjectOptional]protected BuildableOverlay buildableOverlay;

    //Called every frame along with UpdateBlueprint and UpdateBlueprintPosition
    public virtual void ClearBlueprint([NotNull] GameObject preview) {
        // Destroys the preview by default; overrides that keep the object must also free it
        // themselves.
        UnityEngine.Object.Destroy(preview);
    }
    
    public virtual bool UseCorrectedMousePosition() {
        return true;
    }
    //Called every frame while in Build Mode, 3D model is not changed.
    // Not yet used for anything.
    public virtual void UpdateBlueprint([NotNull] GameObject blueprint) {
    }

    /// <summary>
    /// By default it's too complicated to have the same code path for buildings and environment stuff,
    /// therefore the BuildManager2 handles buildings and environment objects if there is no
    /// AbstractDo for them.
    /// </summary>
    [CanBeNull]
    public virtual GameObject CreateCursorObject() {
        // Null tells the caller to fall back to its own building and environment handling.
        return null;
    }

    public virtual void UpdateBlueprintPosition([NotNull] GameObject blueprint, Vector3 pos) {
    }

    public virtual void OnSelect([CanBeNull] GameObject objects, [NotNull] IEnumerable<Tile> tiles) {
    }

    [CanBeNull]
    public virtual string IconName() {
        return null;
    }

    [CanBeNull]
    public virtual string ButtonID() {
        return null;
    }

    [CanBeNull]
    public virtual Texture2D CursorIcon() {
        return cursorRepo.normal;
    }

    [CanBeNull]
    public virtual Texture2D Icon() {
        // Icon depends on IconName; a null name means no icon.
        if (IconName() == null) { return null; }
        return IconTextureBuffer.Get(IconName());
    }

    public virtual void Activate() {

    }

    public virtual void Deactivate() {
    }

    public virtual void Update() {
    }

    public virtual Vector3? UpArrowPosition() {
        return null;
    }

    public virtual Vector3? DownArrowPosition() {
        return null;
    }

    /// <summary>
    /// Contextual hint text
    /// </summary>
    [NotNull]
    public virtual string HintText() { return ""; }
}
