/*
 * Turns object references into names and back through extension methods. Serializing writes a
 * name, or an empty string for null. Deserialize looks the name up in MetaRepository.GoDict, then
 * falls back to ZoneManager by name, and logs and returns null if neither finds it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public static class SerializationExt
{
    [CanBeNull]
    public static System.Collections.Generic.List<string> Serialize( [CanBeNull] this IEnumerable<GameObject> list )
    {
        // A null input list returns null rather than an empty list; null entries inside it are
        // dropped.
        if ( list != null )
        {
            System.Collections.Generic.List<string>? strList = null!;
            
            SerializationUtil.GameObjectListToString( list, ref strList );

            return strList;
        }

        return null;
    }

    [NotNull]
    public static string Serialize( [CanBeNull] this GameObject gameObject )
    {
        return gameObject != null!
                   ? gameObject.name
                   : "";
    }

    [CanBeNull]
    public static GameObject Deserialize( [CanBeNull] this string rep )
    {
        GameObject go = null!; 
        if ( !string.IsNullOrEmpty(rep))
        {
            go = MetaRepository.GoDict.SafeGetByKey( rep );
            if ( go == null! ) go = ZoneManager.Instance.GetByNameNonGeneric( rep )?.gameObject;
            if ( go == null! ) Debug.LogException( new System.Exception( $"No gameObject found for name {rep}." ) );
        }

        return go;
    }

    [CanBeNull]
    public static Tile Deserialize( this Vector3 rep )
    {
        return TileManager.Get( in rep );
    }
}
