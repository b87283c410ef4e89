/*
 * Builds a TextMeshPro sprite asset at runtime from icon textures. SpriteInfoCollector yields
 * object type icons followed by textures from the myicons resources folder. SpriteSheetUpdater
 * packs the readable ones into one atlas, keeps their names in the same order, and turns each
 * packed rectangle into a TMP_Sprite entry. The asset is built at injection and rebuilt on each
 * Update call. TextureImporterExporter reads and writes textures as image files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 7, true)]
public class SpriteSheetUpdater
{
    [Inject, NotNull] private DiContainer diContainer;
    [Inject, NotNull] private SpriteInfoCollector spriteInfoCollector;
    [CanBeNull] private TMP_SpriteAsset spriteAsset;
    [NotNull] public List<string> names = new List<string>();
    private Texture2D _atlasTexture;


    [Inject]
    private void Init()
    {
        GetSpriteAsset();
    }

    [NotNull]
    public TMP_SpriteAsset GetSpriteAsset()
    {
        if (spriteAsset == null)
        {
            Update();
        }

        if (spriteAsset == null)
        {
            throw new System.NullReferenceException("spriteAsset");
        }

        return spriteAsset;
    }


    public void Update()
    {
        const int size = 2048;

        // The atlas texture is created once and reused by later rebuilds.
        if (_atlasTexture == null)
        {
            _atlasTexture = new Texture2D(size, size)
            {
                filterMode = FilterMode.Bilinear,
                name = "Generated Atlas",
                wrapMode = TextureWrapMode.Clamp
            };
        }

        List<SpriteInfo> items = spriteInfoCollector.GetItems().ToList();


        foreach (SpriteInfo i in items.Where(i => i != null))
            if (i.tex != null && !i.tex.isReadable)
                Debug.LogException(new System.Exception("Texture not readable for " + i.name));

        // textures and names use the same filter, so names[i] labels the rectangle that
        // PackTextures returns at pos[i].
        var textures = items.Where(i => i != null && i.tex != null && i.tex.isReadable).Select(i => i.tex).ToArray();

        // Padding is 2 pixels and the atlas may grow to at most 2048; the rectangles come back in
        // 0 to 1 texture coordinates.
        var pos = _atlasTexture.PackTextures(textures, 2, size).NN("pos");


        names = items.Where(i => i != null && i.tex != null && i.tex.isReadable).Select(i => i.name).ToList();

        // Log count below uses all items, including ones skipped as unreadable.
        SetupSpriteAsset(_atlasTexture, pos);


        Debug.Log($"{items.Count} icons added to textmesh sprite sheet.");
    }

    private void SetupSpriteAsset([NotNull] Texture2D atlasTexture, [NotNull] Rect[] pos)
    {
        if (pos == null) throw new System.ArgumentNullException(nameof(pos));

        // A new asset object replaces the previous one on every call.
        spriteAsset = diContainer.Instantiate<TMP_SpriteAsset>();
        spriteAsset.name = "Generated SpriteAsset";
        spriteAsset.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name);


        spriteAsset.spriteSheet =
            atlasTexture ? atlasTexture : throw new System.ArgumentNullException(nameof(atlasTexture));


        int id = 0;

        // Zip stops at the shorter sequence, and id counts from 0 in packing order.
        spriteAsset.spriteInfoList = names.Zip(pos, (itemname, rect) =>
        {
            var tex = new TMP_Sprite();

            tex.id = id++;

            tex.name = itemname;
            // Normalized rectangles become pixels: on a 2048 atlas, rect.x 0.25 gives x 512, and
            // rect.width 0.0625 gives 128 times 0.85, or 108.8.
            tex.x = rect.x * atlasTexture.width;
            tex.y = rect.y * atlasTexture.height;
            tex.width = rect.width * atlasTexture.width * 0.85f;
            tex.height = rect.height * atlasTexture.height * 0.85f;
            tex.xAdvance = 42f;
            tex.scale = 1.0f;
            tex.hashCode = TMP_TextUtilities.GetSimpleHashCode(itemname);
            tex.xOffset = -10.0f;
            tex.yOffset = 40.0f;

            return tex;
        }).ToList();


        spriteAsset.material = new Material(Shader.Find("TextMeshPro/Sprite"));
        spriteAsset.material.name = "Generated Material";
        spriteAsset.material.mainTexture = atlasTexture;
        spriteAsset.UpdateLookupTables();
    }
}

public class SpriteInfo
{
    public Texture2D tex;

    public string name;
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class SpriteInfoCollector
{
    [Inject, NotNull] private ObjectTypeRepo typeRepo;

    [NotNull]
    public IEnumerable<SpriteInfo> GetItems()
    {
        foreach (ObjectType item in typeRepo.AllWhichNeedIcons)
            yield return new SpriteInfo {tex = item.GetIcon(), name = item.name};

        // Resources are loaded only when enumeration reaches this point, after all object type
        // icons.
        var texture2Ds = Resources.LoadAll<Texture2D>("myicons").NN("icons");

        foreach (Texture2D tex in texture2Ds)
            yield return new SpriteInfo {tex = tex, name = tex.name};
    }
}

internal static class TextureImporterExporter
{
    [NotNull]
    public static Texture2D Load([NotNull] string filename)
    {
        if (filename == null) throw new System.ArgumentNullException(nameof(filename));

        byte[] data = File.ReadAllBytes(filename);
        // The 2 by 2 size is a placeholder; LoadImage resizes the texture to the image's
        // dimensions.
        var loadedTexture = new Texture2D(2, 2)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
            name = "load " + filename
        };
        loadedTexture.LoadImage(data);
        return loadedTexture;
    }

    public static void Save([NotNull] string _name, [NotNull] Texture2D texture)
    {
        string dir = Path.GetDirectoryName(_name);
        // Directory creation is outside the try, so its failures propagate, while encode or write
        // failures are only logged.
        if (dir != null) Directory.CreateDirectory(dir);

        try
        {
            File.WriteAllBytes(_name, texture.EncodeToPNG().NN("?"));
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }
}
