/*
 * Makes the Light on this object flicker. Each frame it eases the intensity by adaptrate toward a
 * random target around the intensity captured in Start.
 */
using UnityEngine;

public class Flicker : MonoBehaviour
{
    public float amplitude = 0.5f;

    public float adaptrate = 0.25f;

    public float originalintensity;

    private Light thislight;

    private void Start()
    {
        thislight = base.gameObject.GetComponent<Light>().NN("Light");
        originalintensity = thislight.intensity;
    }

    private void Update()
    {
        if (thislight != null)
        {
            // The target spans originalintensity·(1 ± amplitude/2). With amplitude 0.5 that is
            // 0.75x to 1.25x.
            thislight.intensity = Mathf.Lerp(thislight.intensity, originalintensity * (1f + UnityEngine.Random.value * amplitude - amplitude / 2f), adaptrate);
        }
    }
}
