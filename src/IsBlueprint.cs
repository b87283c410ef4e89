/*
 * Marker component that DoTrackBuildExecute adds to blueprint preview objects.
 */
using UnityEngine;

public class IsBlueprint : MonoBehaviour {
}
