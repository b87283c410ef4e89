/*
 * Draws a fog-of-war overlay: a unit quad scaled to the map, whose texture holds one pixel per
 * tile, opaque where hidden and transparent where revealed. Setup of size, mesh and texture runs
 * on the frame after injection, or earlier if Reveal is called first. Reveal and TryReveal mark
 * tiles in the shared revealed and pixels arrays and tell each tile it is visible. The texture
 * upload happens separately in UpdateTexture through the everySecondManager callback, so revealed
 * tiles appear on screen at the next upload.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, prefab: "misc/FogOfWar")]
public class FogOfWarController : MonoBehaviour
{
    [Inject] [NotNull] private MapSizeInfo mapSize;
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private EverySecondManager everySecondManager;
    
    
    private Texture2D tex;
    private Color[] pixels;
    /// <summary>
    /// Holds one flag per tile, indexed y * mapSize + x and parallel to pixels. It is rebuilt with
    /// every flag false whenever the texture is set up again.
    /// </summary>
    public bool[] revealed;
    public Color blocked = Color.black;
    /// <summary>
    /// Fully transparent, so revealed tiles show the world beneath the overlay.
    /// </summary>
    public Color active = new Color(0,0,0,0);

    /// <summary>
    /// Ensures repeated ResetAll calls register UpdateTexture only once.
    /// </summary>
    private bool running;

    [Inject]
    private void Init([NotNull] NextFrameManager nextFrameManager)
    {
        nextFrameManager.Register(() =>
        {
            // Reveal may already have run the setup; running it again would discard those reveals.
            if (pixels == null)
                ResetAll();
        });
    }
    
    private void ResetAll()
    {
        // Unity's null check is true for a destroyed component, so deferred setup is skipped if
        // the object died first.
        if (this == null || transform == null)
            return;

        SetupSize();
        SetupMesh();
        SetupTexture();

        if (!running)
        {
            running = true;
            everySecondManager.Register(UpdateTexture, gameObject, "UpdateFoWTexture");
        }
    }

    private void SetupSize()
    {
        if (this == null)
            throw new NullReferenceException("this");

        if (transform == null)
            throw new NullReferenceException("transform");

        if(mapSize == null)
                throw  new NullReferenceException("mapSize");

        
            // With mapSize 64 the quad is centred at 31.5 and scaled to 64, so it spans -0.5 to
            // 63.5 and each tile centre falls in the middle of its own pixel.
            transform.position = new Vector3((int) mapSize / 2f - 0.5f, 0.3f, (int) mapSize / 2f - 0.5f);
            transform.localScale = new Vector3((int) mapSize, (int) mapSize, (int) mapSize);
        
    }


    private void SetupMesh()
    {
        if (this == null)
            throw new NullReferenceException("this");
            
        if (gameObject == null)
            throw new NullReferenceException("gameObject");
            
        var mesh = gameObject.GetComponentNotNull<MeshFilter>().mesh;
        if (mesh == null)
            throw new NullReferenceException("mesh");

        {
            // Vertices 0-3 form the top face at height 0, and 4-7 repeat those corners 0.1 lower.
            // The 18 indices make six triangles: two for the top, two for a wall on the -z edge
            // and two on the -x edge.
            mesh.Clear();

            var vertices = new Vector3[8];
            vertices[0] = new Vector3(-0.5f, 0, -0.5f);
            vertices[1] = new Vector3(0.5f, 0, -0.5f);
            vertices[2] = new Vector3(-0.5f, 0, 0.5f);
            vertices[3] = new Vector3(0.5f, 0, 0.5f);

            vertices[4] = new Vector3(-0.5f, -0.1f, -0.5f);
            vertices[5] = new Vector3(0.5f, -0.1f, -0.5f);
            vertices[6] = new Vector3(-0.5f, -0.1f, 0.5f);
            vertices[7] = new Vector3(0.5f, -0.1f, 0.5f);

            var uv = new Vector2[8];
            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(1, 0);
            uv[2] = new Vector2(0, 1);
            uv[3] = new Vector2(1, 1);

            uv[4] = new Vector2(0, 0);
            uv[5] = new Vector2(1, 0);
            uv[6] = new Vector2(0, 1);
            uv[7] = new Vector2(1, 1);

            var triangles = new int[9 *2];
            triangles[0] = 2;
            triangles[1] = 1;
            triangles[2] = 0;

            triangles[3] = 2;
            triangles[4] = 3;
            triangles[5] = 1;

            triangles[6] = 0;
            triangles[7] = 1;
            triangles[8] = 4;

            triangles[9] = 1;
            triangles[10] = 5;
            triangles[11] = 4;

            triangles[12] = 4;
            triangles[13] = 2;
            triangles[14] = 0;

            triangles[15] = 4;
            triangles[16] = 6;
            triangles[17] = 2;

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
        }
    }

    private void SetupTexture()
    {
        //B. Setup the texture the current state of the fog of war as data for our shader
        if (tex != null)
            Destroy(this.tex);
        
        // One pixel per tile. Clamp stops edge pixels from blending with the opposite edge when
        // sampled, and trilinear filtering softens the fog border between tiles.
        tex  = new Texture2D((int)mapSize,(int)mapSize){name="Fog of War", filterMode = FilterMode.Trilinear, anisoLevel = 5, wrapMode = TextureWrapMode.Clamp};
        
        pixels = tex.GetPixels();
        if(pixels == null)
            throw new NullReferenceException("pixels");
        for (var i = 0; i < (int) mapSize * (int) mapSize; i++)
        {
            pixels[i] = blocked;
        }

        // Sizing from pixels keeps TryReveal's length check (mapSize squared) true, and any
        // earlier reveals are cleared on every reset.
        revealed = new bool[pixels.Length];
        
        if(this == null)
            throw new NullReferenceException("this");
        
        if(gameObject == null)
            throw new NullReferenceException("gameObject");
        
        var meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            throw new ArgumentNullException(nameof(meshRenderer));
        var materiel = meshRenderer.material;
        if (materiel == null)
            throw new ArgumentNullException("meshRendererMaterial");
        materiel.mainTexture = tex;

        // Queue 3100 draws after Unity's default Transparent queue (3000), so the fog covers
        // transparent scene objects.
        materiel.renderQueue = 3100;
    }

    public bool Reveal(GameObject go, int range)
    {
        if (go == null)
            throw new NullReferenceException("go");
        
        if (pixels == null)
            //revealarray not initialized, do that
            ResetAll();
        var changed = false;
        // Tiles are revealed only when go maps to a tile. Because |= does not short-circuit, every
        // tile in range is processed, and the result is true if any of them was newly revealed.
        if (TileManager.Get(go) != null)
        {
            foreach (var t in tileEnumerator.TilesAround(go, range))
            {
                changed |= TryReveal(t);
            }
        }
        return changed;
    }

    public bool TryReveal(Tile tile)
    {
        if (tile == null)
            throw new NullReferenceException("tile");
        
        if (revealed == null)
            throw new NullReferenceException("revealed");

        if (pixels == null)
            throw new NullReferenceException("pixels");
        // Out-of-range coordinates throw rather than wrap. Without this, x = 64 on a 64-wide map
        // would land on the next row.
        if (tile.x < 0 || tile.x >= (int) mapSize)
        {
            throw new Exception($"Invalid x position {tile.x}/{(int) mapSize}");
        }
        
        if (tile.y < 0 || tile.y >= (int) mapSize)
        {
            throw new Exception($"Invalid y position {tile.y}/{(int) mapSize}");
        }
        
        if (revealed.Length != (int) mapSize * (int) mapSize)
        {
            throw new Exception($"Invalid revealed array length {revealed.Length}/{(int) mapSize}");
        }
        // Index is row-major: with mapSize 64, tile (3, 2) gives 2 * 64 + 3 = 131.
        var index = tile.y * (int) mapSize + tile.x;
        if (index < 0 || index >= revealed.Length)
        {
            Debug.LogException(new Exception($"Invalid index{index} {revealed.Length}"));
            return false;
        }

        // Only a first reveal changes state and calls MakeVisible. Repeat calls return false so
        // callers can tell whether anything changed.
        if (!revealed[index])
        {
            revealed[index] = true;
            pixels[index] = active;
            tile.MakeVisible();
            return true;
        }
        return false;
    }


    private void UpdateTexture()
    {
        if (tex != null)
        {
            // Copies the whole pixel array back and uploads it, so every reveal since the last
            // call appears at once.
            tex.SetPixels(pixels);
            tex.Apply();
        }
    }
}
