/*
 * RailwayCrossingInfo defines a crossing building by its gate object type and gate offset.
 * RailwayCrossingCC builds the gate on Start and records the tiles around a square centred one
 * unit in front of the building. Each frame it swings the gate toward closed while any track
 * segment on those tiles is reserved, and toward open otherwise. ShouldClose caches the segments
 * for those tiles and rebuilds the cache whenever one is null or invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation(
    "A railway crossing. Closes when a train passes.",
    DocumentationAttribute.EInfoType.Building)]
public class RailwayCrossingInfo : BuildingInfo {
    [Documentation(
        "Type to use as gate.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string GateType;

    [Documentation(
        "Relative position of gate.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 GatePosition;

    public override Type InstantiationType => typeof(RailwayCrossingCC);
}

public class RailwayCrossingCC : BuildingCC<RailwayCrossingInfo>,
                                 IDeconstructable {
    [Inject]
    [NotNull]
    private ObjectFactory objectFactory;

    [Inject]
    [NotNull]
    private TileEnumerator tileEnumerator;

    [Inject]
    [NotNull]
    private TrackSegmentManager trackSegmentManager;

    /// <summary>
    /// current runs from 0, closed, to 1, open, and the gate angle is -current * 75 degrees about
    /// z. At speed 1 per second, a full swing takes one second.
    /// </summary>
    private const float ClosingOpeningSpeed = 1f;
    [NotNull] private        GameObject gate;
    [NotNull] private        Transform  gateTransform;
    private                  float      current;
    private                  float      speed;
    private                  float      target = 1f;

    [NotNull]
    private readonly List<Tile> observedTiles = new List<Tile>();

    [CanBeNull]
    [ItemNotNull]
    private List<TrackSegment> cachedSegments;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        objectFactory        = injectionFastPath.objectFactory;
        tileEnumerator       = injectionFastPath.tileEnumerator;
        trackSegmentManager = injectionFastPath.trackSegmentManager
                           ?? throw new NullReferenceException("trackSegmentManager");
    }

    // ReSharper disable once UnusedMember.Local
    private void Start() {
        SetupGate();

        if (transform == null)
            throw new NullReferenceException("transform");

        Vector3 onFront = transform.position + transform.rotation * Vector3.forward;
        observedTiles.AddRange(tileEnumerator.TilesAroundSquare(
                                   Mathf.RoundToInt(onFront.x),
                                   Mathf.RoundToInt(onFront.z),
                                   3f));
    }

    /// <summary>
    /// The gate model sits under an empty pivot placed at GatePosition, offset back by
    /// -GatePosition. The model therefore appears at the building's origin but rotates around the
    /// pivot point.
    /// </summary>
    private void SetupGate() {
        gate = new GameObject();
        gate.SetParent(gameObject);
        Transform temp = gate.transform;

        if (temp == null) {
            throw new NullReferenceException("temp");
        }

        gateTransform               = temp;
        gateTransform.localPosition = type.GatePosition;
        GameObject g = objectFactory.Create(type.GateType.NN("?"));
        g.SetParent(gate, false);
        MeshRenderer meshRenderer = g.GetComponent<MeshRenderer>();

        if (meshRenderer == null) {
            throw new NullReferenceException("meshRenderer");
        }

        meshRenderer.enabled = true;

        Transform gTransform = g.transform;

        if (gTransform == null) {
            throw new ArgumentNullException("gTransform");
        }

        gTransform.localPosition = -type.GatePosition;
    }

    private void Update() {
        target = ShouldClose() ? 0 : 1;

        if (gateTransform == null) return;

        // Steps toward target and clamps, so 0.98 plus a step of 0.05 becomes 1, not 1.03.
        // Rotation is written only while the gate is moving.
        if (current < target) {
            current += ClosingOpeningSpeed * Time.deltaTime;

            if (current > target) {
                current = target;
            }

            gateTransform.localRotation =
                Quaternion.Euler(0f, 0f, -current * 75f);
        }
        else if (current > target) {
            current -= ClosingOpeningSpeed * Time.deltaTime;

            if (current < target) {
                current = target;
            }

            gateTransform.localRotation =
                Quaternion.Euler(0f, 0f, -current * 75f);
        }
    }

    private bool ShouldClose() {
        if (cachedSegments == null
         || cachedSegments.Any(s => s == null || s.invalid)) {
            // Looks up the segment on each observed tile and drops tiles with no segment.
            cachedSegments = observedTiles.Select(trackSegmentManager.GetSegment)
                                          .NotNull()
                                          .ToList();
        }

        return cachedSegments != null && cachedSegments.Any(s => s != null && s.IsReserved());
    }
}
