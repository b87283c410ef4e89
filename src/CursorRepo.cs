/*
 * Asset that holds the cursor textures, one for each cursor mode.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Collections/CursorRepo")]
[Bind(Bind.From.PrefabInstance, prefab: "ui/Repo/CursorRepo")]
public class CursorRepo : ScriptableObject
{
    public Texture2D normal;
    public Texture2D construct;
    public Texture2D mine;
    public Texture2D zone;
}
