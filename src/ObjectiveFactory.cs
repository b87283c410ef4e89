/*
 * Builds an objective by resolving the class "Objectives.Obj" plus Type, so "Build" gives
 * Objectives.ObjBuild. It is created through the container so injection runs, then Init is called;
 * unknown types are logged and return null.
 */
using System;
using JetBrains.Annotations;
using Objectives;
using UnityEngine;
using Zenject;

[Bind]
public class ObjectiveFactory
{
    [Inject, NotNull] DiContainer diContainer;

    [CanBeNull]
    public AbstractObjective Create([NotNull] ObjectiveInfo _info)
    {
        if (_info == null)
            throw new ArgumentNullException(nameof(_info));
        var type = Type.GetType("Objectives.Obj" + _info.Type);
        if (type == null)
        {
            Debug.LogException(new Exception("no objective type: " + _info.Type));
            return null;
        }
        var com = (AbstractObjective) diContainer.Instantiate(type).NN("?");
        com.Init(_info);
        return com;
    }
}
