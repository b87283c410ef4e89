/*
 * Registers conditional, transient bindings so components receive their object type data by
 * injection. An ObjectType goes into a member named objectType, and ModelInfo and BaseInfo go into
 * any MonoBehaviour; each is read from the injecting component's GetObjectType(). VoxelModel is
 * served for every request as a new instance, initialised with the requesting component's
 * GameObject. Each factory throws when the injection context or its target object is missing.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public static class ObjectTypeDependencies
{
    public static void Bind([NotNull] DiContainer Container)
    {
        if (Container == null) throw new ArgumentNullException(nameof(Container));
        
        {
            Container.Bind<ObjectType>().FromMethod(e =>
            {
                if (e == null) throw new NullReferenceException(nameof(e));
                var argObjectInstance = (MonoBehaviour) e.ObjectInstance;
                if (argObjectInstance == null) throw new ArgumentNullException(nameof(argObjectInstance));
                return argObjectInstance.GetObjectType();
            }).AsTransient().When(e => e?.ObjectInstance is MonoBehaviour && e.MemberName == "objectType");
        }
        
        {
            Container.Bind<ModelInfo>().FromMethod(e =>
            {
                if (e == null) throw new NullReferenceException(nameof(e));
                var temp = (MonoBehaviour) e.ObjectInstance;
                if (temp == null) throw new NullReferenceException(nameof(temp));
                return temp.GetObjectType().modelInfo;
            }).AsTransient().When(e => e?.ObjectInstance is MonoBehaviour);
        }
        
        {
            Container.Bind<BaseInfo>().FromMethod(e =>
            {
                if (e == null) throw new NullReferenceException(nameof(e));
                var argObjectInstance = (MonoBehaviour) e.ObjectInstance;
                if (argObjectInstance == null) throw new NullReferenceException(nameof(argObjectInstance));
                return argObjectInstance.GetObjectType().baseInfo;
            }).AsTransient().When(e => e?.ObjectInstance is MonoBehaviour);
        }

        // With no When condition, this factory handles every VoxelModel request, and a request
        // whose target is not a Component fails with the member details in the message.
        Container.Bind<VoxelModel>().FromMethod(e =>
        {
            if (e == null) throw new NullReferenceException(nameof(e));
            var monoBehaviour = e.ObjectInstance as Component;
            if (monoBehaviour == null) throw new NullReferenceException($"monoBehaviour für {e.MemberName} {e.MemberType} {e.ParentContext?.MemberName}");
            // Instantiated through the container so the VoxelModel's own injections are filled
            // before Init runs.
            var result = Container.Instantiate<VoxelModel>();
            var gameObject = monoBehaviour.gameObject;
            // Equals(null) also catches destroyed Unity objects, which compare equal to null even
            // though the reference is set.
            if (gameObject == null || gameObject.Equals(null)) throw new NullReferenceException($"monoBehaviour.gameObject für {e.MemberName} {e.MemberType} {e.ParentContext?.MemberName}");
            result.Init(gameObject);
            return result;
        }).AsTransient();
    }
}
