/*
 * Describes how an object type's voxel model is scaled, animated and decorated, and loads its
 * voxel prefabs on demand. The Prefabs property builds its list once through CreatePrefabs and
 * caches it in _prefabs until InvalidatePrefabs clears it; each list entry is the VoxTemplate
 * array imported for one model variation. GetPrefabs and PrefabFullForVariation read from that
 * cache, the latter picking the frame given by BuildFrames as the finished model. Loading looks up
 * the object type by this info's name in ObjectTypeRepo and creates each VoxImporter through the
 * injected DiContainer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("Information regarding the voxel model.", DocumentationAttribute.EInfoType.General)]
public class ModelInfo : ComponentInfo {

    /// <summary>
    /// Resolved only on first .Value access, which happens inside CreatePrefabs.
    /// </summary>
    [Inject][NotNull] private readonly LazyInject<ObjectTypeRepo> objectTypeRepo;
    [Inject][NotNull] private readonly DiContainer diContainer;



    [Documentation("ID of the material to use. (0=standard, 1=transparent)", DocumentationAttribute.EInfoType.Unspecified)]
    public int MaterialID;

    [Documentation("Scale in x-dimension.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ScaleX = 1f;

    [Documentation("Scale in y-dimension.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ScaleY = 1f;

    [Documentation("Scale in z-dimension.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ScaleZ = 1f;

    [Documentation("How many animation steps per second.", DocumentationAttribute.EInfoType.Unspecified)]
    public float AnimationSpeed = 1f;

    [Documentation("Height at which arrows etc. are displayed.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Height = 1f;

    [Documentation("Ignore other modifiers and set the height of this object (e.g. for tile overhangs).", DocumentationAttribute.EInfoType.Unspecified)]
    public float HeightOverride = -1f;

    /// <summary>
    /// indexOfFullVariation uses this to pick frame BuildFrames - 1 as the completed model, clamped
    /// to the frames actually imported.
    /// </summary>
    [Documentation("Number of building animation frames.", DocumentationAttribute.EInfoType.Unspecified)]
    public int BuildFrames;

    [Documentation("Number of animation frames (e.g. walking).", DocumentationAttribute.EInfoType.Unspecified)]
    public int AnimationFrames = 1;

    /// <summary>
    /// 0 means a single model whose file name has no number; n loads files suffixed 1 through n.
    /// </summary>
    [Documentation("Number of model variations (e.g. colonists). To use this, create as many model files, e.g. xxx1.vox, xxx2.vox etc.", DocumentationAttribute.EInfoType.Unspecified)]
    public int ModelVariations;

    [Documentation("Extract top face. Used for tiles.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool TopLayerOnly;

    /// <summary>
    /// ModelVerticeCountChecker only checks vertex counts for models with this set.
    /// </summary>
    [Documentation("Catches shadows from lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DrawShadows = true;

    [Documentation("Used for UI elements.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DestroyAfterAnimationCycle;

    [Documentation("Show an arrow when in build mode, e.g. conveyor belts.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool ShowIndicationArrow;

    [Documentation("Direction for the indication arrow", DocumentationAttribute.EInfoType.Unspecified)]
    public int IndicationArrowAngle;

    [Documentation("Animation starts automatically when object is spawned, e.g. UI or scenery.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AnimationAutoStart;

    [Documentation("Random time offset for animation", DocumentationAttribute.EInfoType.Unspecified)]
    public float AnimationRandomOffset;

    [Documentation("Animation is synced automatically, e.g. harvest indicators.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AnimationAutoSync;

    [Documentation("Do not actually spawn (used for ocean).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DoNotSpawn;

    [Documentation("Combine adjacent meshes. Do not use for non-static things. (used for floor tiles).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CombineMeshes;

    [Documentation("Is overhang between two terrain types.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Overhang;

    [Documentation("Override the size of the bounding box (where to click to select an object). Note: This is overridden when you specify Walls.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 BoundingBoxExtent = Vector3.zero;

    [Documentation("+-separated list of modifiers to be applied when spawning (rtx, rty, rtz, rr).", DocumentationAttribute.EInfoType.Unspecified)]
    public string ModifierStack;

    [Documentation("Use special material. Used for ocean and water.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CustomMaterial;

    [Documentation("Special effects to add. Multiple effects can be separated by ;. The syntax for each element is: name of the object,x,y,z", DocumentationAttribute.EInfoType.Unspecified)]
    [NotNull] public string SpecialPrefabs = "";

    [Documentation("Height of special effects.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialHeight;


    [Documentation("Color of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public Color SpecialLightColor = new Color(0, 0, 0, 0);

    [Documentation("Range of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightRange;

    [Documentation("Intensity of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightIntensity;

    [Documentation("Flicker intensity of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightFlicker;

    [Documentation("Color of special effect fog. (The game picks a random color between 1 and 2 for every particle)", DocumentationAttribute.EInfoType.Unspecified)]
    public Color FogColor1;

    [Documentation("Color of special effect fog. (The game picks a random color between 1 and 2 for every particle)", DocumentationAttribute.EInfoType.Unspecified)]
    public Color FogColor2;

    [Documentation("Near plane of this light's shadows.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightNearPlane;

    [Documentation("Icon. (generated internally)", DocumentationAttribute.EInfoType.Unspecified)]
    public Texture2D icon;
    
    [Documentation("Generate IconsForAllVariations", DocumentationAttribute.EInfoType.Unspecified)]
	public bool IconsForAllVariations;


    /// <summary>
    /// Cache behind Prefabs; null means not yet built or invalidated.
    /// </summary>
    private List<VoxTemplate[]> _prefabs;


    /// <summary>
    /// Clamps BuildFrames - 1 into [0, Length - 1]: BuildFrames 3 with 5 frames gives 2,
    /// BuildFrames 0 gives 0, and BuildFrames 4 with only 2 frames gives 1.
    /// </summary>
    private int indexOfFullVariation([NotNull] VoxTemplate[] getPrefabs) {
        if (getPrefabs == null) throw new ArgumentNullException("getPrefabs");
        return Mathf.Min(getPrefabs.Length - 1, Mathf.Max(0, BuildFrames - 1));
    }

    [NotNull]
    public VoxTemplate PrefabFullForVariation(int i) {
        // Unlike GetPrefabs, an out-of-range variation here throws instead of falling back to
        // variation 0.
        if (i < 0) throw new Exception($"Invalid index {i}");
        if (i >= Prefabs.Count) throw new Exception($"Invalid index {i}/{Prefabs.Count}");
        var prefabFullForVariation = GetPrefabs(i)[indexOfFullVariation(GetPrefabs(i))];
        if (prefabFullForVariation == null) throw new ArgumentNullException("prefabFullForVariation");
        return prefabFullForVariation;
    }

    /// <summary>
    /// Finished model of the first variation; reading it loads the prefabs if they are not cached
    /// yet.
    /// </summary>
    [NotNull]
    public VoxTemplate PrefabFull => PrefabFullForVariation(0);

    [NotNull]
    public List<VoxTemplate[]> Prefabs => _prefabs ?? (_prefabs = CreatePrefabs());
    /// <summary>
    /// Total model count with 0 variations counted as one: 3 variations × 4 animation frames gives
    /// 12.
    /// </summary>
    public int ModelCount => (ModelVariations == 0 ? 1 : ModelVariations) * AnimationFrames;

    /// <summary>
    /// The next Prefabs access re-imports every variation from disk.
    /// </summary>
    public void InvalidatePrefabs() {
        _prefabs = null;
    }

    public static bool PrefabsExist(string basefilename) {
        // Checks only whether the file's directory holds any file ending in .vox, not that this
        // particular file exists.
        var path = Path.GetDirectoryName(basefilename);
        if (path == null) throw new NullReferenceException("path");
        return Directory.GetFiles(path).Any(f => f.EndsWith(".vox"));
    }

    [NotNull]
    public List<VoxTemplate[]> CreatePrefabs() {
        var prefabsOfAll = new List<VoxTemplate[]>();

        try {
            // Loop count, again treating 0 variations as one.
            var modelVariations = ModelVariations == 0 ? 1 : ModelVariations;
            for (var vi = 0; vi < modelVariations; vi++) {
                // Suffixes are 1-based: base name x with ModelVariations 2 loads x1.vox and
                // x2.vox, with optional small models x1S.vox and x2S.vox; with 0 it loads x.vox.
                var variationName = ModelVariations == 0 ? "" : (vi + 1).ToString();
                {
                    if (objectTypeRepo.Value == null) throw new NullReferenceException("typeRepo");
                    var objectType = objectTypeRepo.Value.Get(name);
                    var basefilename = objectType.basefilename + variationName + ".vox";
                    var smallbasefilename = objectType.basefilename + variationName + "S.vox";
                    // A missing small model reaches the importer as null, whereas a missing main
                    // model throws below.
                    if (!File.Exists(smallbasefilename)) smallbasefilename = null;
                    if (File.Exists(basefilename)) {
                        var voxImporter = diContainer.Instantiate<VoxImporter>();
                        voxImporter.Init(basefilename, smallbasefilename, name, TopLayerOnly, objectType);
                        try {
                            var prefabsForVariation = voxImporter.Import();
                            if (prefabsForVariation == null) throw new Exception("Error loading voxel model for " + basefilename);
                            prefabsOfAll.Add(prefabsForVariation);
                        }
                        catch (Exception ex) {
                            // Wraps import failures with the file name; the outer catch wraps
                            // again with the type name, so the innermost exception holds the
                            // original cause.
                            throw new Exception("Error loading " + basefilename, ex);
                        }
                    }
                    else {
                        throw new Exception("Prefab not found: " + basefilename);
                    }
                }
            }
        }
        catch (Exception ex) {
            // Any failing variation aborts the whole build; because the exception leaves the
            // Prefabs getter before assignment, _prefabs stays null and the next access tries
            // again.
            throw new Exception("Error creating prefabs for type " + name, ex);
        }

        return prefabsOfAll;
    }

    [NotNull]
    public VoxTemplate[] GetPrefabs(int i) {
        // Indices at or beyond the loaded count are logged and replaced by variation 0 rather than
        // throwing.
        if (i >= Prefabs.Count) {
            Debug.LogException(new Exception($"Prefab {i} >= {Prefabs.Count} for {name}."));
            i = 0;
        }
        // A null entry throws instead of being returned, keeping the NotNull contract.
        if (Prefabs[i] == null) throw new NullReferenceException($"Prefabs[{i}]");
        return Prefabs[i];
    }
}
