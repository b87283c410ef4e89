/*
 * Holds one production recipe: input and output object types, a build time, and optional
 * probabilities and custom name. Unity does not serialize the ObjectType references, so
 * OnBeforeSerialize stores their names in _inputs and _outputs. OnAfterDeserialize then injects
 * dependencies and resolves those names back through objectTypeRepo.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class Recipe : ISerializationCallbackReceiver {
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private Localization localization;
    
    [NonSerialized] [NotNull] [ItemNotNull] public  ObjectType[] inputs;
    [NonSerialized] [NotNull] [ItemNotNull] public  ObjectType[] outputs;
    [CanBeNull]     public readonly float[]                      probabilities;
    [CanBeNull]     public readonly string                       customName;
    [SerializeField] public int buildtime;

    [SerializeField] [ItemNotNull] private string[] _outputs;
    [SerializeField] [ItemNotNull] private string[] _inputs;

    public Recipe([NotNull] ObjectType[] inputs, [NotNull] ObjectType[] outputs, int buildtime, [CanBeNull] float[] probabilities, [CanBeNull] string customName) {
        this.inputs  = inputs ?? throw new ArgumentNullException(nameof(inputs));
        this.outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        this.probabilities = probabilities;
        this.customName    = customName;
        // An empty outputs array is rejected, so a constructed recipe has at least one output.
        if (!outputs.Any()) throw new ArgumentNullException("No outputs specified.");
        this.buildtime = buildtime;
        InjectionChecker.CheckInjection(this, "");
    }

    public override string ToString() {
        if (inputs == null) return "?inputs";
        if (outputs == null) return "?outputs";
        return inputs.Select(i => i.name).Cat(",") + "=>" + outputs.Select(i => i.name).Cat(",");
    }

    [NotNull]
    public string GetOutputString(bool showInputs) {
        if (outputs == null) return "";

        if (!string.IsNullOrEmpty(customName)) {
            // localization may still be null at this point, so dependencies are injected on demand
            // before the lookup.
            if (localization == null) ExtInjection.Inject(this);
            return localization.Get(customName);
        }

        // Distinct input names, each wrapped in #, are joined with no separator.
        var inputString =
            inputs.Any() ? inputs.Select(i => "#" + i.name + "#").Distinct().Cat("") : "";

        var firstType = outputs.FirstOrDefault();
        if (firstType == null) return "[no output]";
        // Counts repeats of the first output only; e.g. outputs [A, A, B] give "2x" plus A's
        // localized name, followed by "..." because B is not shown.
        var firstCount = outputs.Count(e => e == firstType);
        var outputName = firstType.localizedName;
        if (firstCount > 1)
            outputName = $"{firstCount}x{outputName}";
        if (outputs.Length > firstCount)
            outputName += "...";

        // Inputs are appended in parentheses only when requested and when there are any.
        return inputString != "" && showInputs ? outputName + " (" + inputString + ")" : outputName;
    }

    public void OnBeforeSerialize() {
        // A null array stays null in the serialized field, so OnAfterDeserialize leaves the
        // matching runtime array untouched.
        if (outputs != null)
            _outputs = outputs.Select(i => i.name).NotNull().ToArray();
        else _outputs = null;
        if (inputs != null)
            _inputs = inputs.Select(i => i.name).NotNull().ToArray();
        else _inputs = null;
    }

    public void OnAfterDeserialize() {
        // Must run before the lookups below, which use the injected objectTypeRepo.
        ExtInjection.Inject(this);

        if (_outputs != null) {
            outputs = _outputs.Select(objectTypeRepo.Get).ToArray();
            // Any name the repo cannot resolve aborts deserialization with an exception instead of
            // leaving a null entry.
            foreach (var o in outputs) 
                if (o == null) throw new NullReferenceException("Output is null.");
        }

        if (_inputs != null) {
            inputs = _inputs.Select(objectTypeRepo.Get).ToArray();
            foreach (var objectType in inputs) 
                if (objectType == null) throw new NullReferenceException("Input is null.");
        }
    }
}
