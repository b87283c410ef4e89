/*
 * Routes a GameObject to the systems its ObjectType asks for: wind and mineable info on
 * registration, wind alone on unregistration. Objects without meta are ignored, as are systems
 * that were not injected.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class SystemRepo
{
    [Inject, NotNull] private DiContainer diContainer;
    [InjectOptional, CanBeNull] private WindSystem windSystem;


    [InjectOptional, CanBeNull] private MineableContentCreator mineableContentCreator;


    public void Register([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));

        if (!go.HasMeta()) return;

        ObjectType type = go.GetObjectType();

        // The null checks guard the optional injections, so a missing system just skips that info.
        if (type.windInfo != null && windSystem != null) windSystem.Register(type.windInfo, go);

        if (type.mineableInfo != null && mineableContentCreator != null)
            mineableContentCreator.Register(type.mineableInfo, go);
    }

    public void UnRegister([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));

        if (!go.HasMeta()) return;

        if (go.GetObjectType().windInfo != null && windSystem != null) windSystem.UnRegister(go);
    }
}
