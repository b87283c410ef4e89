/*
 * On start, adjusts the button on this object. In demo mode it is disabled, its label is greyed
 * and it gets the DemoDisable tooltip. Otherwise, if the tutorial has not been played, it gets a
 * warning state and the TutorialWarning tooltip. Any exception is logged instead of thrown, so a
 * failure here leaves the rest of the scene running.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class DemoButtonDisabler : MonoBehaviour
{
    [Inject, NotNull] private AlreadyPlayedTutorialInfo alreadyPlayedTutorial;

    private void Start()
    {
        try
        {
            if (DemoState.DEMO)
            {
                WelmeraButton welmeraButton = GetComponent<WelmeraButton>();
                if (welmeraButton != null)
                {
                    welmeraButton.SetButtonEnabled(false);

                    // get the text on the button and change it an gray it
                    var text = welmeraButton.GetComponentInChildren<TextMeshProUGUI>();
                    // The label is optional; without one the button is still disabled and still
                    // gets its tooltip.
                    if (text != null)
                    {
                        text.color = Color.grey;
                    }

                    gameObject.UITooltip("DemoDisable");
                }
            }
            else if (alreadyPlayedTutorial != null && !alreadyPlayedTutorial)
            {
                WelmeraButton welmeraButton = GetComponent<WelmeraButton>();
                if (welmeraButton != null)
                {
                    welmeraButton.SetWarning(true);
                    gameObject.UITooltip("TutorialWarning");
                }
            }
        }
        catch(System.Exception e)
        {
            Debug.LogException(e);
        }
    }
}
