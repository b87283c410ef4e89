/*
 * Fills in the credits text by replacing the BACKERS placeholder in the credits asset with the
 * backer list. The result goes to the text mesh, and then the CreditsAutoScroller on that same
 * object is restarted.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

public class CreditsScreenController : ModalPanel
{
    public TextAsset creditsFile;
    public TextAsset backerNames;
    public TextMeshProUGUI textMesh;

    public override string ButtonID => null;

    public override void UpdateUI()
    {
        if (textMesh == null)
        {
            throw new NullReferenceException(nameof(textMesh));
        }

        if (creditsFile == null)
        {
            throw new NullReferenceException(nameof(creditsFile));
        }

        if (backerNames == null)
        {
            throw new NullReferenceException(nameof(backerNames));
        }
        var creditsString = creditsFile.text.NN("creditsFile.text");

        // Backer names are read one per line and sorted with the default string order. Each is
        // wrapped in a nobr tag so TextMeshPro keeps a name on one line, and the results go to Cat
        // with a comma separator.
        var backersText = backerNames.text.NN("backerNames.text").Split('\n')
            .OrderBy(n => n)
            .Select(s => $"<nobr>{s}</nobr>")
            .Cat(", ");

        creditsString = creditsString.Replace("BACKERS", backersText);

        textMesh.text = creditsString;
        var creditsAutoScroller = textMesh.GetComponent<CreditsAutoScroller>();
        if (creditsAutoScroller == null)
        {
            throw new ArgumentNullException(nameof(creditsAutoScroller));
        }
        // Calling Start directly resets y to startY, so every refresh scrolls the credits from the
        // top again.
        creditsAutoScroller.Start();
    }
}
