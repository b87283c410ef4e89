/*
 * Popup that destroys its whole object when the left mouse button is pressed outside any UI
 * element, or when "Cancel" is pressed.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class WelmeraPopup : MonoBehaviour
{
    [NotNull] private EventSystem eventSystem;

    private void Start()
    {
        // The current EventSystem is cached at Start and used in Update to tell clicks on UI apart
        // from clicks elsewhere.
        this.eventSystem = EventSystem.current.NN("eventSystem");
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }

    public void Update()
    {
        if (Input.GetMouseButtonDown(0) && this.eventSystem.IsPointerOverGameObject() == false)
        {
            this.Close();
        }

        if (Input.GetButtonDown("Cancel"))
        {
            this.Close();
        }
    }
}
