/*
 * Opens the configured URL when the WelmeraButton on this object is clicked, after logging it and
 * sending an analytics event with the link.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Zenject;

public class WebLinkOpener : MonoBehaviour
{
    public string URL;


    private void Start()
    {
        // Needs an WelmeraButton on the same object, otherwise Start throws.
        this.GetComponent<WelmeraButton>().onClicked.AddListener(() => this.Open());
    }


    private void Open()
    {
        Debug.Log("Opening URL: " + this.URL);
        // Reported as an analytics store-opened event with the URL attached.
        AnalyticsEvent.StoreOpened(StoreType.Soft, new Dictionary<string, object> { { "Link", this.URL } });
        Application.OpenURL(this.URL);
    }
}
