/*
 * Extension methods that look up each GameObject's metadata in MetaRepository.Dict and derive
 * faction, object type and mining state from it. Meta(GameObject) is the central lookup, and most
 * other methods go through it. HasMeta lets callers check for an entry without the exceptions Meta
 * throws. SetFaction writes the faction both to the metadata and to the object's controller
 * components, so the two stay in step.
 */
using Base;
using JetBrains.Annotations;
using UnityEngine;

public static class ExtMetaGameObject
{
    [NotNull]
    public static MetaInfo Meta([NotNull] this MonoBehaviour mb)
    {
        if (mb == null)
            throw new System.ArgumentNullException(nameof(mb));
        else
            return mb.gameObject.Meta();
    }

    public static void SetFaction([NotNull] this GameObject go, Faction faction)
    {
        if (go == null)
            throw new System.NullReferenceException(nameof(go));
        
        go.Meta().SetFaction(faction);
        // Each controller component also carries the faction. A component that matches more than
        // one of the checks below receives every matching update.
        foreach(var c in  go.GetComponents<MetaWorldObjectController>().NN("?"))
        {
            if(c is ActorCC ac)
                ac.faction = faction;
            if(c is ClaimCC cc)
                cc.faction = faction;
            if(c is IBuilding ib)
                ib.SetFaction(faction);
        }
    }

    [Pure]
    public static bool HasMeta([NotNull] this GameObject go) => MetaRepository.Dict.ContainsKey(go);
    
    [Pure]
    [NotNull]
    public static MetaInfo Meta([NotNull] this GameObject go)
    {
        try
        {
            // A null key or a missing entry makes the dictionary throw. The handler turns those
            // two cases into ArgumentExceptions that name the object and rethrows any other
            // exception unchanged.
            return MetaRepository.Dict[go].NN("?");
        }
        catch (System.Exception )
        {
            if(go == null)
                throw new System.ArgumentException("go is null");
            if (!MetaRepository.Dict.ContainsKey(go))
                throw new System.ArgumentException("go " + go.name + " not in repo");
            throw;
        }
    }

    [NotNull]
    [Pure]
    public static ObjectType GetObjectType([NotNull] this GameObject gameobject)
    {
        try
        {
            return gameobject.Meta().type;
        }
        catch (System.Exception)
        {
            if(gameobject == null)
                throw new System.ArgumentException("Trying to get type for null game object.");
            // Calling Meta again rethrows its more specific message for a missing entry before the
            // generic exception is reached.
            gameobject.Meta();
            throw new System.ArgumentException("?");
        }
    }

    [NotNull]
    public static ObjectType GetObjectType([NotNull] this MonoBehaviour mb)
    {
        if (mb == null)
            throw new System.ArgumentNullException(nameof(mb));
        try
        {
            return mb.gameObject.GetObjectType();
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e);
            // Logs to the console, then rethrows with the original stack trace.
            throw;
        }
    }

    public static bool CanBeMined([NotNull] this GameObject go)
    {
        var meta = go.HasMeta();
        if(!meta)
            return false;
        var info = go.Meta();
        // Mineable only when metadata exists, the remaining-content list is set and the type
        // defines mineableInfo.
        return info.mineableContentLeft != null && info.type.mineableInfo != null;
    }

    [NotNull]
    public static System.Collections.Generic.List<string> AccessMineableContent([NotNull] this GameObject go)
    {
        if (go == null)
            throw new System.ArgumentNullException(nameof(go));

        if (!go.HasMeta())
        {
            Debug.LogWarning($"No meta for {go}");
            // This fresh list is stored nowhere, so anything added to it is lost.
            return new System.Collections.Generic.List<string>();
        }
        
        var info = go.Meta();
        var mc = info.mineableContentLeft;
        // On first access the list is created and stored, so entries callers add persist in the
        // metadata. This also makes mineableContentLeft non-null, which CanBeMined checks.
        if (mc == null)
        {
            info.mineableContentLeft = mc = new System.Collections.Generic.List<string>();
        }
        return mc;
    }
}
