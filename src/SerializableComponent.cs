/*
 * Holds one component as its type name plus a JSON copy of its fields. Serialize fills both from a
 * live component. Deserialize recreates or reuses that component on a GameObject, overwrites its
 * fields from the JSON, and then completes setup for a MetaWorldObjectController.
 */
using System;
using Zenject;

[System.Serializable]
public class SerializableComponent
{
    [Inject, JetBrains.Annotations.NotNull]
    public DiContainer diContainer;

    [Inject, JetBrains.Annotations.NotNull]
    public InjectionFastPath injectionFastPath;

    public string type;
    public string data;

    public void Deserialize(UnityEngine.GameObject go)
    {
        if (go == null)
        {
            throw new NullReferenceException(nameof(go));
        }
        
        if (type == null)
        {
            throw new NullReferenceException(nameof(type));
        }
       
        // Serialize stores the short type name without a namespace, and Type.GetType must resolve
        // it from that. Unknown names are logged and skipped, except AutoConstructionJobCC, which
        // is dropped silently.
        var typeClass = System.Type.GetType(type);

        if (typeClass == null)
        {
            if (type == "AutoConstructionJobCC") // dead
            {
                return;
            }

            UnityEngine.Debug.LogException(new System.Exception("typeClass for " + type));
            return;
        }
        // An existing component of that type is reused; otherwise one is added through the
        // container so that it is injected. The type must implement ISerializeComponent, or the
        // cast throws.
        var component = (ISerializeComponent)(go.GetComponent(typeClass) ?? diContainer.InstantiateComponent(typeClass, go));

        if (component == null)
        {
            throw new NullReferenceException(nameof(component));
        }
        
        // Overwrites only the fields present in the JSON, on the existing instance.
        UnityEngine.JsonUtility.FromJsonOverwrite(data, component);

        // Injection and type setup run after the data is applied.
        if (component is MetaWorldObjectController m)
        {
            m.InjectFrom(injectionFastPath);
            m.InitType(go.GetObjectType());
        }
    }

    public SerializableComponent Serialize([JetBrains.Annotations.NotNull] ISerializeComponent serializeComponent)
    {
        if (serializeComponent == null)
        {
            throw new ArgumentNullException(nameof(serializeComponent));
        }
        
        type = serializeComponent.GetType().Name;

        try
        {
            data = UnityEngine.JsonUtility.ToJson(serializeComponent);
        }
        catch (System.Exception e)
        {
            throw new Exception($"Error serializing component {serializeComponent}",e);
        }

        return this;
    }
}
