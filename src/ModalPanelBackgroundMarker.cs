using UnityEngine;

/// <summary>
///     Wenn auf einen UI-Element ein solches Component angehängt wird, wird es ebenfalls deaktiviert/aktiviert, wenn ein
///     ModalPanel der Hintergrund deaktiviert wird.
/// </summary>
public class ModalPanelBackgroundMarker : MonoBehaviour
{
}
