/*
 * Attribute that attaches a free-text description and a category tag to a declaration, as the info
 * classes further down use it.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using Zenject;

public class DocumentationAttribute : System.Attribute {
    /// <summary>
    ///     Constructor for <see cref="DocumentationAttribute" />.
    /// </summary>
    public DocumentationAttribute([NotNull] String _info, EInfoType _infoType = EInfoType.Unspecified) {
        this.info = _info;
        this.infoType = _infoType;
    }
    /// <summary>
    /// Same as the main constructor with the arguments swapped, so the category can be written
    /// first.
    /// </summary>
    public DocumentationAttribute(EInfoType _infoType, [NotNull] String _info) : this(_info, _infoType) { }

    public String info;
    public EInfoType infoType;

    public enum EInfoType {
        General,
        Building,
        Actor,
        ModDescription,
        Scenery,
        Vehicle,
        Items,
        MapModifier,
        Data,
        Terrain,
        Unspecified,
        Scenario,
    }
}
