/*
 * Tints the whole map with one colour per tile, using a point-filtered texture as large as the map
 * in tiles on this object's MeshRenderer. Activate stores the tile-to-colour function, shows the
 * renderer, centres and scales the object over the map and then fills the texture. UpdateTexture
 * runs again on every HoverTileChanged or BuildingRotated signal, but does nothing while the
 * renderer is hidden. Deactivate only hides the renderer and leaves the texture and function in
 * place.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class AbstractOverlay : MonoBehaviour, IInitializable, System.IDisposable {

    [NotNull] [Inject] private MapSizeInfo mapSize;
    // https://answers.unity.com/questions/255227/whats-a-cheap-way-to-render-a-grid-or-highlight-te.html

    private Texture2D tex;
    private MeshRenderer meshRenderer;
    private System.Func<Tile, Color> ColorFunction;

    void Awake() {
        meshRenderer = GetComponent<MeshRenderer>();
        // The overlay starts hidden until a caller supplies a colour function.
        Deactivate();
    }

    public void Deactivate() {
        if (meshRenderer != null) { meshRenderer.enabled = false; }
    }

    public void Activate([NotNull] System.Func<Tile, Color> _ColorFunction) {
        ColorFunction = _ColorFunction;
        if (meshRenderer == null) { throw new System.NullReferenceException(nameof(meshRenderer)); }
        meshRenderer.enabled = true;

        if (this == null) { throw new System.NullReferenceException("this"); }
    
        if (transform == null) { throw new System.NullReferenceException(nameof(transform)); }
        // Places the centre over the middle of the tile grid and slightly above ground; with a map
        // size of 64 this gives (31.5, 0.15, 31.5) and a scale of 64.
        transform.position = new Vector3(0.5f, 0, 0.5f) * ((int)mapSize -1) + Vector3.up * 0.15f;
        transform.localScale = Vector3.one * (int)mapSize;

        UpdateTexture();
    }


    public void UpdateTexture() {
        // Unity's overloaded == makes a destroyed component equal null, so signals that arrive
        // after destruction return here.
        if (this == null) { return; }
        if (meshRenderer == null || !meshRenderer.enabled) { return; }

        // The texture is created once, on first use, and reused on later updates.
        if (tex == null) {
            tex = new Texture2D((int)mapSize, (int)mapSize, TextureFormat.ARGB32, false) {
                filterMode = FilterMode.Point,
                name = "Overlay"
            };
        }
        var pixels = tex.GetPixels();
        if (pixels == null) { throw new System.ArgumentNullException(nameof(pixels)); }
        if (ColorFunction != null) {
            for (int i = 0; i < (int)mapSize; i++) {
                for (int j = 0; j < (int)mapSize; j++) {
                    var tile = TileManager.Get(in i, in j);
                    // Column i maps to tile x and row j to tile y, so tile (3, 2) on a 64-wide map
                    // goes to pixel 3 + 2 * 64 = 131.
                    pixels[i + j * (int)mapSize] = ColorFunction.Invoke(tile);

                }
            }
        }
        tex.SetPixels(pixels);
        tex.Apply();
        if (meshRenderer == null) { throw new System.NullReferenceException(nameof(meshRenderer)); }
        var meshRendererMaterial = meshRenderer.material;
        if (meshRendererMaterial == null) { throw new System.ArgumentNullException(nameof(meshRendererMaterial)); }
        meshRendererMaterial.mainTexture = tex;
    }

    [Inject]
    public void Initialize() {
        signalBus.Subscribe<Signal.HoverTileChanged>(UpdateTexture);
        signalBus.Subscribe<Signal.BuildingRotated>(UpdateTexture);
    }

    public void Dispose() {
        signalBus.TryUnsubscribe<Signal.HoverTileChanged>(UpdateTexture);
        signalBus.TryUnsubscribe<Signal.BuildingRotated>(UpdateTexture);
    }

    [NotNull] [Inject] private SignalBus signalBus;
}
