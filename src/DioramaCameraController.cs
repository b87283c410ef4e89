/*
 * Orbits the camera around a center point at a fixed distance, bobbing its height on a sine wave
 * and always facing the center.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, scene: 63)]
public class DioramaCameraController : MonoBehaviour {
    public float RotationSpeed;
    public float Height;
    public float Distance;
    public float HeightAmplitude;
    public float HeightFrequency;
    public Vector3 center = new Vector3(4,0,4);
    public float rot = 0;
    public bool rotate = true;
    private float dheight;

    [NotNull] private Transform cachedTransform;

    private void Start() {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");
        cachedTransform = transform;
    }

    private void Update() {
        if (rotate) rot += Time.deltaTime * RotationSpeed;
        dheight = HeightAmplitude * Mathf.Sin(HeightFrequency * Time.time);

        if (cachedTransform != null) {
            // Offset is Distance along (sin rot, 0, cos rot) with rot in radians, so rot 0 puts
            // the camera Distance units along +z from center, raised by Height plus the bob.
            cachedTransform.position = center + (Height + dheight) * Vector3.up + (Distance * new Vector3(Mathf.Sin(rot), 0f, Mathf.Cos(rot)));
            cachedTransform.rotation = Quaternion.LookRotation(center - cachedTransform.position, Vector3.up);
        }
    }
}
