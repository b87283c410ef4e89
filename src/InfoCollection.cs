using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A named set of component infos read from one asset file (object types, maps, modifiers,
/// scenarios...). Lookups are by component type. The elements are saved as type name plus JSON
/// each, because JsonUtility would write a List&lt;ComponentInfo&gt; with the base fields only.
/// </summary>
[Serializable]
public abstract class InfoCollection : ISerializationCallbackReceiver
{
    /// <summary>
    /// Name of the asset, e.g. "SettlerMale"; every element carries it as its own name.
    /// </summary>
    [NotNull] public string name;

    /// <summary>
    /// Path of the asset without extension; models and sounds are found beside it.
    /// </summary>
    [NotNull] public string basefilename;

    [NonSerialized] [NotNull] [ItemNotNull] public List<ComponentInfo> elements = new List<ComponentInfo>();

    [SerializeField] private List<string> _elementTypes;
    [SerializeField] private List<string> _elements;

    protected InfoCollection([NotNull] string basefilename, [NotNull] string name)
    {
        this.basefilename = basefilename ?? throw new ArgumentNullException(nameof(basefilename));
        this.name = name ?? throw new ArgumentNullException(nameof(name));
    }

    /// <summary>
    /// Takes the parsed components, names each after this collection, then runs PostInit.
    /// </summary>
    public void Init([NotNull] [ItemNotNull] List<ComponentInfo> components)
    {
        if (components == null) throw new ArgumentNullException(nameof(components));
        elements = components;
        foreach (var e in elements.NotNull()) e.name = name;
        PostInit();
    }

    /// <summary>
    /// Runs once after Init; subclasses cache their lookups here.
    /// </summary>
    public virtual void PostInit()
    {
    }

    /// <summary>
    /// A component added without a name is named after this collection.
    /// </summary>
    public void Add([NotNull] ComponentInfo componentInfo)
    {
        if (componentInfo == null) throw new ArgumentNullException(nameof(componentInfo));
        if (string.IsNullOrEmpty(componentInfo.name)) componentInfo.name = name;
        elements.Add(componentInfo);
    }

    /// <summary>
    /// Components keep their own names, e.g. the modifier they came from.
    /// </summary>
    public void AddRange([NotNull] [ItemNotNull] IEnumerable<ComponentInfo> componentInfos)
    {
        elements.AddRange(componentInfos.NN("componentInfos"));
    }

    /// <summary>
    /// The first component of type T (or derived from it), or null.
    /// </summary>
    [CanBeNull]
    public T CI<T>() where T : ComponentInfo => elements.OfType<T>().FirstOrDefault();

    [NotNull]
    public T CINN<T>() where T : ComponentInfo =>
        CI<T>() ?? throw new NullReferenceException($"{typeof(T).Name} missing in {name}");

    [NotNull]
    [ItemNotNull]
    public IEnumerable<T> CIs<T>() where T : ComponentInfo => elements.OfType<T>();

    public bool HasCI<T>() where T : ComponentInfo => CI<T>() != null;

    public bool HasCI<T>([CanBeNull] out T componentInfo) where T : ComponentInfo
    {
        componentInfo = CI<T>();
        return componentInfo != null;
    }

    public void OnBeforeSerialize()
    {
        _elementTypes = elements.Select(e => e.GetType().FullName).ToList();
        _elements = elements.Select(e => JsonUtility.ToJson(e)).ToList();
    }

    public void OnAfterDeserialize()
    {
        if (_elementTypes == null || _elements == null) return;
        elements = new List<ComponentInfo>();
        for (int i = 0; i < _elementTypes.Count && i < _elements.Count; i++)
        {
            var type = Type.GetType(_elementTypes[i].NN("type"));
            if (type == null)
            {
                Debug.LogException(new Exception($"Unknown component type {_elementTypes[i]} in {name}"));
                continue;
            }

            var e = (ComponentInfo) JsonUtility.FromJson(_elements[i], type).NN("element");
            // Like Island: read outside the container, so injected fields are filled here.
            ExtInjection.activeContainer?.Inject(e);
            elements.Add(e);
        }
    }
}
