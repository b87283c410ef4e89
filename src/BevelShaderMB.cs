/*
 * Applies an edge and bevel image effect to a camera by blitting every frame through a material,
 * and retunes that material's edge settings from a zoom value. Start makes the camera produce a
 * depth-normals texture, which the material samples.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

public class BevelShaderMB : MonoBehaviour {
    public Material vectorShader;

    // Use this for initialization
    void Start()
    {
        var component = GetComponent<Camera>();
        if (component == null) throw new System.ArgumentNullException(nameof(component));
        // The shader needs depth and normals, so this component has to sit on a GameObject that
        // has a Camera.
        component.depthTextureMode = DepthTextureMode.DepthNormals;
    }

    /// <summary>
    /// Runs before transparent geometry is drawn, so the effect applies only to opaque surfaces.
    /// </summary>
    [ImageEffectOpaque]
    void OnRenderImage([NotNull] RenderTexture source, [NotNull] RenderTexture destination)
    {
        Graphics.Blit(source, destination, vectorShader);
    }

    public void SetZoom(float f)
    {
        // Taking the square root makes the settings change faster near zero zoom. For f = 0.25, h
        // = 0.5, which gives a sample distance of 1.125, a threshold of 0.006, a strength of 2.25
        // and an intensity of 11.25. Mathf.Lerp clamps h to the range 0 to 1.
        var h = Mathf.Pow(f, 1 / 2f);
        if (vectorShader != null)
        {
            vectorShader.SetFloat("_SampleDistance", Mathf.Lerp(1.75f, 0.5f, h));
            vectorShader.SetFloat("_EdgeThreshhold", Mathf.Lerp(0.002f, 0.01f, h));
            vectorShader.SetFloat("_EdgeStrength", Mathf.Lerp(4.5f, 0f, h));
            vectorShader.SetFloat("_Intensity", Mathf.Lerp(17.5f, 5f, h));
        }
    }
}
