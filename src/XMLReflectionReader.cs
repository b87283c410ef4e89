/*
 * Reads an XML definition file into a list of ComponentInfo objects by reflection. Each child
 * element of the root names a type, which is resolved with Type.GetType and created through the
 * Zenject DiContainer. Each child element of a component names a public field, matched
 * case-insensitively. The field's text is parsed by ProcessBasicTypes, ProcessGeometryTypes and
 * ProcessGameTypes according to the field's type. Components are returned in document order.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.IO;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

[Bind(Bind.From.New, Bind.As.Transient)]
public class XMLReflectionReader  {
    [NotNull]
    private readonly DiContainer diContainer;
    [NotNull]
    private LookupGenerator<string, Type> TypeLookup = new LookupGenerator<string, Type>(s => Type.GetType(s ?? throw new ArgumentNullException(nameof(s))));
    [NotNull]
    private LookupGenerator<Type, Dictionary<string, FieldInfo>> TypeFieldLookup = new LookupGenerator<Type, Dictionary<string, FieldInfo>>(type => type.GetFields().ToDictionary(f => f.Name.ToLower(), f=>f));
    public XMLReflectionReader([NotNull] DiContainer diContainer) {
        this.diContainer = diContainer;
    }

    [NotNull]
    private XmlDocument ReadXML([NotNull] string file)
    {
        try {
            XmlDocument xmldoc = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(ReadFile(file));
            return xmldoc;
        } catch (Exception e) {


            // Any failure, including a missing or unreadable file, is reported as a syntax error
            // with the cause attached.
            throw new Exception("Major syntax error in file " + file, e);
        }
    }

    [NotNull]
    private string ReadFile([NotNull] string file)
    {
        StreamReader streamReader = System.IO.File.OpenText(file);
        string result = streamReader.ReadToEnd();
        streamReader.Close();
        return result;
    }
    [NotNull]
    public List<ComponentInfo> XMLToComponentList([NotNull] string file) {
        if (file == null) {
            throw new ArgumentNullException(nameof(file));
        }
        XmlDocument xmldoc = this.ReadXML(file);
        List<ComponentInfo> list = new List<ComponentInfo>();
        var xmldocDocumentElement = xmldoc.DocumentElement;
        if (xmldocDocumentElement == null) {
            throw new ArgumentNullException(nameof(xmldocDocumentElement));
        }
        foreach (object componentObject in xmldocDocumentElement.ChildNodes)
        {
            XmlNode componentNode = (XmlNode) componentObject;
            // Only comment nodes are skipped at this level; at field level, every node whose name
            // starts with '#', such as text, CDATA or comments, is skipped.
            if (componentNode.Name == "#comment")
            {
                continue;
            }
            Type type = TypeLookup.Get(componentNode.Name);
            // Creating the component through the container fills its injected members; a type that
            // is not a ComponentInfo fails the cast and throws below.
            ComponentInfo componentInfo = this.diContainer.Instantiate(type) as ComponentInfo;
            if (componentInfo == null)
            {
                throw new Exception("infocomp " + componentNode.Name);
            }
            foreach (object fieldObject in componentNode.ChildNodes)
            {
                XmlNode fieldNode = (XmlNode) fieldObject;
                if (fieldNode.Name.StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    // Element names are lower-cased to match the TypeFieldLookup keys, so <Speed>
                    // and <speed> set the same field; unknown names only produce a warning.
                    if (!TypeFieldLookup.Get(type).ContainsKey(fieldNode.Name.ToLower())) {
                        Debug.LogWarning("Field not found: " + componentNode.Name + ":" + fieldNode.Name + " (" + file + ")");
                        continue;
                    }
                    FieldInfo field = TypeFieldLookup.Get(type)[fieldNode.Name.ToLower()].NN("tlf");
                    // The field is recorded in DefinedFields before parsing, so it is recorded
                    // even when no parser handles its type.
                    componentInfo.DefinedFields.SafeAdd(field);
                    // Each processor returns without change unless the field type is one it
                    // handles, and their type sets do not overlap, so at most one of the three
                    // writes the field.
                    this.ProcessBasicTypes(field, componentInfo, fieldNode.InnerText);
                    this.ProcessGeometryTypes(field, componentInfo, fieldNode.InnerText);
                    this.ProcessGameTypes(field, componentInfo, fieldNode.InnerText);
                    // An unhandled field type keeps its prior value. The warning fires only if
                    // that value is null, so an unhandled value-type field never warns.
                    if (field.GetValue(componentInfo) == null)
                    {
                        Debug.LogWarning($"Cannot parse type {field.FieldType}:{componentNode.Name}:{fieldNode.Name} ({file})");
                    }
                }
                catch (Exception e) {
                    throw new Exception("Error parsing: " + componentNode.Name + ":" + fieldNode.Name + ":" + fieldNode.InnerText + " for " + file, e);
                }
            }
            list.Add(componentInfo);
        }
        return list;
    }

    private void ProcessGameTypes<T>([NotNull] FieldInfo field, [NotNull] T infocomp, [NotNull] string innerText) where T : ComponentInfo {
        if (field.FieldType == typeof(Faction))
        {
            field.SetValue(infocomp, innerText.ToFaction());
            return;
        }
    }
    private void ProcessGeometryTypes<T>([NotNull] FieldInfo field, [NotNull] T infocomp, [NotNull] string innerText) where T : ComponentInfo {
        if (field.FieldType == typeof(Vector2))
        {
            field.SetValue(infocomp, innerText.ToVector2());
            return;
        }
        if (field.FieldType == typeof(Vector3))
        {
            field.SetValue(infocomp, innerText.ToVector3());
            return;
        }
        // A boxed Vector3 is accepted for a Vector3? field, since a boxed nullable holds its
        // underlying value.
        if (field.FieldType == typeof(Vector3?))
        {
            field.SetValue(infocomp, innerText.ToVector3());
            return;
        }
        if (field.FieldType == typeof(Vector3[]))
        {
            field.SetValue(infocomp, innerText.ToVector3Array());
            return;
        }
        if (field.FieldType == typeof(PositionAndRotation))
        {
            field.SetValue(infocomp, innerText.ToPositionAndRotation());
            return;
        }
        if (field.FieldType == typeof(PositionAndRotation[]))
        {
            field.SetValue(infocomp, innerText.ToPositionAndRotationArray());
            return;
        }
    }

    private void ProcessBasicTypes<T>([NotNull] FieldInfo field, [NotNull] T infocomp, [NotNull] string innerText) where T : ComponentInfo {
        if (field.FieldType == typeof(int))
        {
            field.SetValue(infocomp, innerText.ToInt());
            return;
        }
        if (field.FieldType == typeof(int[]))
        {
            // int.Parse throws on any non-numeric piece, such as the x in "1,x", and the caller
            // wraps that exception with context.
            field.SetValue(infocomp, innerText.CommaSplit().Select(int.Parse).ToArray());
            return;
        }
        if (field.FieldType == typeof(bool))
        {
            // Any integer above zero is true: "1" and "5" give true, while "0" and "-1" give
            // false.
            field.SetValue(infocomp, innerText.ToInt() > 0);
            return;
        }
        if (field.FieldType == typeof(string))
        {
            field.SetValue(infocomp, innerText);
            return;
        }
        if (field.FieldType == typeof(string[]))
        {
            field.SetValue(infocomp, Util.ParseRecipeString(innerText).ToArray());
            return;
        }
        if (field.FieldType == typeof(float))
        {
            field.SetValue(infocomp, innerText.ToFloat());
            return;
        }
        if (field.FieldType == typeof(float[]))
        {
            field.SetValue(infocomp, innerText.CommaSplit().Where(e=>e!=null).Select(s => s.ToFloat()).ToArray());
            return;
        }
        if (field.FieldType == typeof(NumRange))
        {
            field.SetValue(infocomp, innerText.ToNumRange());
            return;
        }
        if (field.FieldType == typeof(Color))
        {
            // TryParseHtmlString accepts forms such as #RGB, #RRGGBB, #RRGGBBAA and named colours
            // like red; anything else throws.
            if (ColorUtility.TryParseHtmlString(innerText, out Color color))
            {
                field.SetValue(infocomp, color);
                return;
            }
            throw new ArgumentException($"Color string {innerText} could not be parsed");
        }
    }
}
