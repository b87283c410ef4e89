/*
 * Builds the semi-transparent preview object shown at the cursor in build mode. Create
 * instantiates the model for the chosen variation, adds arrows at a workshop's input and output
 * spots, makes the whole object 30 percent opaque and can add one more indication arrow. GetRelRot
 * picks each spot's arrow angle from whichever offset axis is larger.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class BuildCursorGenerator {

    #region Injections
    [NotNull] [Inject] private ObjectTypeRepo objectTypeRepo;

    [NotNull] [Inject] private ObjectFactory objectFactory;
    [NotNull] [Inject] private VoxelInitializer voxelInitializer; // Model instantiation
    [NotNull] [Inject] private SimpleObjectCreator simpleObjectCreator;
    [NotNull] [Inject] private TransparencyManager transparencyManager;


    #endregion
    [NotNull]
    public GameObject Create([NotNull] ObjectType type, int variation, int rotation) {
        if (type == null) { throw new ArgumentNullException(nameof(type)); }

        // Throws when the model instance could not be made, so callers always get an object back.
        var go = voxelInitializer.Instantiate(type.modelInfo.PrefabFullForVariation(variation));
        if (go == null) { throw new NullReferenceException(nameof(go)); }
        

        var asWorkshop = type.automaticWorkshopInfo; // Leave it separated to avoid destroyed/null confusion
        if (asWorkshop != null) {
            // Enable Workshop Arrows / i.e. indicate production spots
            AddProductPlacementIndicator(go, asWorkshop, rotation + type.modelInfo.IndicationArrowAngle);
        }
        // Transparency is applied after the workshop arrows are attached, so the arrows fade along
        // with the model.
        transparencyManager.MakeTransparent(go, 0.3f);

        if (type.modelInfo.ShowIndicationArrow) {
            objectFactory.Create(objectTypeRepo.Get("IndicationArrow"), 0, 0, go, 1f, type.modelInfo.IndicationArrowAngle, -1, Faction.Neutral, true);
        }

        return go;
    }

    private void AddProductPlacementIndicator([NotNull] GameObject go,  [NotNull] AbstractWorkshopInfo ws, int rotation) {
        foreach (var input in ws.InputSpots) {            
            var a = GetRelRot(input.x, input.z);
            simpleObjectCreator.Create(
                objectTypeRepo.Get("IndicationArrow"),
                input.x, input.z, rot: rotation + a)
                    .SetParent(go);
        }
        foreach (var output in ws.OutputSpots) {
            var a = GetRelRot(output.x, output.z);
            simpleObjectCreator.Create(
                objectTypeRepo.Get("IndicationArrow"),
                output.x, output.z, rot: rotation + 180+ a)
                    .SetParent(go);
        }        
    }

    /// <summary>
    /// The axis with the larger offset wins, and a tie goes to x: an offset of (2, -1) gives 270,
    /// (0, 3) gives 180, (0, -3) gives 0 and (-1, 1) gives 90.
    /// </summary>
    private float GetRelRot(float dx, float dz) {
        if (Mathf.Abs(dz) > Mathf.Abs(dx)) {
            if (dz > 0) {
                return 180f;
            } else {
                return 0;
            }
        } else {
            if (dx > 0) {
                return 270f;
            } else {
                return 90f;
            }
        }
    }
}
