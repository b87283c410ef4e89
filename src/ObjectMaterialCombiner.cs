/*
 * Packs the textures of every vox template into one 4096-pixel atlas, records each template's
 * rectangle, and builds two Standard-shader materials on it: opaque at index 0 and translucent at
 * index 1. The loader calls Initialize(null) during loading, so all repository types are used.
 * UpdateMesh later remaps a template's mesh UVs into its rectangle. The static CheckPresent relies
 * on the instance stored when injection runs Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class LMaterialCombination : ILoader
{
    [Inject] [NotNull] private ObjectMaterialCombiner materialCombiner;

    private bool loaded;

    public int Priority() => 2;

    public string PhaseName() => "LoadingPhase.ObjectMaterialCombiner";

    public bool IsLoaded() => loaded;

    /// <summary>
    /// All the work is synchronous, so loaded is set right after Initialize and nothing is yielded.
    /// </summary>
    public System.Collections.IEnumerator Execute()
    {
        materialCombiner.Initialize(null);
        loaded = true;
        yield break;
    }
}

[Bind(Bind.From.New, Bind.As.Single, false)]
public class ObjectMaterialCombiner
{
    [NotNull] private readonly Dictionary<VoxTemplate, Rect> positions = new Dictionary<VoxTemplate, Rect>();
    /// <summary>
    /// The cache holds the remapped UVs. Since mesh.uv is overwritten with them, a repeated
    /// UpdateMesh applies the cached array instead of transforming already transformed coordinates
    /// a second time.
    /// </summary>
    [NotNull] private readonly Dictionary<VoxTemplate, Vector2[]> uvs = new Dictionary<VoxTemplate, Vector2[]>();
    [NotNull] [ItemNotNull] private List<Material> materials = new List<Material>();
    private const int size = 4096;
    private Texture2D atlasTexture;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    private static ObjectMaterialCombiner instance;


    [Inject]
    private void Init()
    {
        instance = this;
    }

    public void Initialize([CanBeNull] [ItemNotNull] List<ObjectType> types)
    {
        CreateAtlas(types);
        CreateStandardMaterial();
        CreateTransparentMaterial();
    }

    public void UpdateMesh([NotNull] VoxTemplate voxtemp)
    {
        if (voxtemp == null)
            throw new NullReferenceException(nameof(voxtemp));

        // Templates without an atlas rectangle keep their UVs unchanged.
        if (positions.ContainsKey(voxtemp))
        {
            var position = positions[voxtemp];
            if (!uvs.ContainsKey(voxtemp))
            {
                var toCache = (from v in voxtemp.mesh.uv.NN("?")
                    select position.ApplyTransform(v)).ToArray();
                uvs.Add(voxtemp, toCache);
            }

            voxtemp.mesh.uv = uvs[voxtemp];
            voxtemp.mesh.RecalculateNormals();
            voxtemp.meshUpdated = true;
        }
    }

    private void CreateAtlas([CanBeNull] [ItemNotNull] List<ObjectType> types)
    {
        if (atlasTexture != null) UnityEngine.Object.Destroy(atlasTexture);
        atlasTexture = new Texture2D(size, size) {filterMode = FilterMode.Point, anisoLevel = 1, mipMapBias = -.5f, wrapMode = TextureWrapMode.Clamp};
        atlasTexture.name = "Atlas";

        // Each type's Prefabs holds groups of templates, which are flattened and stripped of
        // nulls. The texture array is built from the same array, so rects[i] from PackTextures
        // belongs to voxTemplates[i].
        var voxTemplates = (types ?? objectTypeRepo.All)
            .SelectMany(ot => ot.modelInfo.Prefabs)
            .SelectMany(pff => pff)
            .Where(e => e != null)
            .ToArray();

        var textures = voxTemplates
            .Where(pf => pf != null)
            .Select(pf => pf.texture)
            .ToArray();

        // PackTextures leaves 2 pixels of padding, caps the atlas at 4096 pixels, and returns
        // rectangles in normalized 0–1 UV space.
        Rect[] rects = atlasTexture.PackTextures(textures, 2, size);
        if (rects == null)
            throw new ArgumentNullException(nameof(rects));

        for (var i = 0; i < voxTemplates.Length; i++)
        {
            var prefab = voxTemplates[i] ?? throw new NullReferenceException("prefab");
            var rect = rects[i];
            positions.Add(prefab, rect);
        }

        // The pixels now live in the atlas, so the source textures are destroyed and unused assets
        // unloaded.
        foreach (var texture2D in textures)
        {
            UnityEngine.Object.Destroy(texture2D);
        }

        Resources.UnloadUnusedAssets();
    }

    public static void CheckPresent([NotNull] VoxTemplate p)
    {
        if (!instance.positions.ContainsKey(p))
        {
            Debug.LogError("Texture not in atlas for "+p.name);
        }
    }

    private void CreateTransparentMaterial()
    {
        // The alpha of 0.75 and the settings below give the fade setup: source-alpha blending, no
        // depth writes, and render queue 3000 so the material draws with other transparent
        // geometry.
        var material = new Material(Shader.Find("Standard"))
        {
            mainTexture = atlasTexture, enableInstancing = true,
            color =  new Color(1f, 1f, 1f, 0.75f)
        };
        material.SetFloat("_Glossiness", 0.7f);
        material.SetFloat("_Metallic", 0.35f);
        material.SetInt("_SpecularHighlights", 1);
        material.SetInt("_GlossyReflections", 1);

        material.SetFloat("_Mode", 2);
        material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3000;
        materials.Add(material);
    }

    private void CreateStandardMaterial()
    {
        var material = new Material(Shader.Find("Standard")) {mainTexture = atlasTexture, enableInstancing = true};
        material.SetFloat("_Glossiness", .25f);
        materials.Add(material);
    }

    /// <summary>
    /// Only indices 0 (opaque) and 1 (translucent) exist after Initialize. Any other index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public Material GetMaterial(int num = 0) => materials[num];
}
