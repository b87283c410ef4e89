/*
 * Scrolls the belt texture by shifting the main texture's v offset each frame by elapsed time
 * times speed, keeping u at 0.25. OnFinalize switches to the renderer's own material instance.
 */
using JetBrains.Annotations;
using UnityEngine;

public class ConveyorBeltTextureMover : MonoBehaviour, IFinalizationCallbackReceiver
{
    [NotNull]
    [CheckInjection]
    public Material material;

    public float speed;

    private static readonly int MainTex = Shader.PropertyToID("_MainTex");

    private void Start()
    {
        InjectionChecker.CheckInjection(this);
    }

    private void Update()
    {
        material.SetTextureOffset(MainTex, new Vector2(.25f, -Time.time * speed));
    }

    public void OnFinalize()
    {
        var renderer = GetComponent<MeshRenderer>();
        if (renderer != null && renderer.material != null) material = renderer.material;
    }
}
