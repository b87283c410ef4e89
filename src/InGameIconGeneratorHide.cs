/*
 * Marker component: objects carrying it are hidden while icons are being generated.
 */
using UnityEngine;

public class InGameIconGeneratorHide : MonoBehaviour
{
}
