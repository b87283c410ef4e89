/*
 * On every enable, this looks up key in the localization, runs the text through the icon parser
 * when one was injected, and writes it to a TextMeshProUGUI on the same object. If there is none,
 * it writes to a legacy UI Text, and otherwise logs an error.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using JetBrains.Annotations;

public class TextLocalizer : MonoBehaviour
{
    [Inject, NotNull] private Localization localization;

    [InjectOptional] private IconParser iconParser;

    public string key;

    public void OnEnable()
    {
        // Before injection has supplied localization, the component does nothing.
        if (this != null && gameObject != null && localization != null)
        {
            var textMesh = gameObject.GetComponent<TextMeshProUGUI>();

            var text = localization.Get(key);
            if (iconParser != null) text = iconParser.Parse(text);

            if (textMesh != null) textMesh.text = text;
            else
            {
                Text textt = GetComponent<Text>();
                if (textt != null) textt.text = text;
                else Debug.LogError("No text for " + gameObject.name);
            }
        }
    }
}
