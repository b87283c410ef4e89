/*
 * On injection, sets the system cursor to the normal texture, with its hotspot 3 pixels in from
 * the top left.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class CursorSetter : MonoBehaviour
{
    [Inject]
    private void DoIt([NotNull] CursorRepo cursorRepo)
    {
        Cursor.SetCursor(cursorRepo.normal, new Vector2(3f, 3f), CursorMode.Auto);
    }
}
