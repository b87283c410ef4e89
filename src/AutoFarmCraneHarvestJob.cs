/*
 * A crane job that moves to a grown plant's tile and, when it ends, mines the plant there through
 * the mining executor. The plant is saved as a string and resolved on load. The executor is
 * injected again whenever it is missing.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[System.Serializable]
public class AutoFarmCraneHarvestJob : Depot.AbstractCraneJob {
    [Inject, NotNull] private MiningExecutor miningExecutor;
    [NotNull] private PlantCC plant;
    [SerializeField] private string _plant;
    public AutoFarmCraneHarvestJob(
        [NotNull] DepotCrane crane,
        [NotNull] PlantCC plant,
        [NotNull] Tile targetTile,
        [NotNull] MiningExecutor miningExecutor
    ) : base(crane, targetTile, startbias: 0.083333336f) {
        if (crane == null) {
            throw new ArgumentNullException(nameof(crane));
        }

        if (plant == null) {
            throw new ArgumentNullException(nameof(plant));
        }

        if (targetTile == null) {
            throw new ArgumentNullException(nameof(targetTile));
        }

        this.plant = plant;
        if (plant == null) {
            throw new NullReferenceException(nameof(plant));
        }

        this.miningExecutor = miningExecutor;
        // Starts in the move-to-target state, so the crane heads straight to the plant's tile.
        craneState = CraneState.MOVETOTARGET;
    }
    protected override void OnEnd() {
        if (miningExecutor == null) {
            // A job whose executor is missing, such as one loaded from a save, gets it by
            // injection before mining.
            this.Inject();
        }

        if (plant != null) {
            miningExecutor.Mine(plant.gameObject, null, null, null, targetTile, false, true);
        }
    }
    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourToString(plant, ref _plant);
    }
    public override void OnAfterDeserialize() {
        base.OnAfterDeserialize();
        try {
            SerializationUtil.StringToMonoBehaviour(_plant, ref plant);
        } catch (Exception e) {
            Debug.LogException(new Exception("Error deserializing plant " + _plant, e));
        }
    }
}
