/*
 * Shows patch notes as pages in the menu. Init toggles the demo and early-access notices and
 * defers the rest one frame through NextFrameManager. LateInit registers with the
 * PageSelectionController on the same GameObject, selects the last patch note, and puts that
 * note's first line in the version label. ShowPage fills the text for a page.
 */
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class VersionInfoDisplay : MonoBehaviour, IPageSelectionClient {
    [Inject]
    [NotNull]
    PatchInfo versionInfo;

    public TextMeshProUGUI patchnoteDisplay;
    public GameObject demoNotice;
    public GameObject earlyAccessNotice;
    public WelmeraButton welmeraButton;
    public TextMeshProUGUI VersionNumberDisplay;

    [Inject]
    void Init([NotNull] NextFrameManager nextFrameManager) {
        if (demoNotice != null) {
            demoNotice.SetActive(DemoState.DEMO);
        }

        if (earlyAccessNotice != null) {
            earlyAccessNotice.SetActive(!DemoState.DEMO);
        }

        nextFrameManager.Register(LateInit);
    }

    void LateInit() {
        // The component may have been destroyed during the deferred frame.
        if (this == null) {
            return;
        }

        var psc = GetComponent<PageSelectionController>().NN("?");
        psc.Register(this);
        // Count - 1 selects the last entry; with 5 notes that is page 4.
        psc.SetPage(versionInfo.Patchnotes.Count - 1);

        if (VersionNumberDisplay != null) {
            VersionNumberDisplay.text = versionInfo.Patchnotes.Last().NN("?").Split('\n').First();
        }

        // inited is set last, so any ShowPage call caused by SetPage above does not invoke the
        // button.
        inited = true;
    }
    
    private bool inited = false;
    public int NumberOfPages() => versionInfo.Patchnotes.Count;
    
    public void ShowPage(int i) {
        if (patchnoteDisplay == null) {
            throw new System.NullReferenceException(nameof(patchnoteDisplay));
        }

        // After setup, showing a page while the display is inactive clicks the button.
        if (inited && !patchnoteDisplay.gameObject.activeSelf && welmeraButton != null) {
            welmeraButton.onClicked.Invoke();
        }

        patchnoteDisplay.text = versionInfo.Patchnotes[i];
    }
}
