// Stand-in for Unity's UnityEngine.JsonUtility and ISerializationCallbackReceiver (the engine is not rebuilt here), with Unity's rules through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        /// <summary>
        /// ReferenceLoopHandling.Ignore leaves out a member that points back at an object already
        /// being written, whereas Unity writes nested serializable classes by value down to a depth
        /// limit of 10.
        /// </summary>
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Newtonsoft writes any top-level value here, numbers, strings and arrays included,
            // while Unity's JsonUtility supports only a plain serializable class or struct, a
            // MonoBehaviour or a ScriptableObject at the top level.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Unity's FromJson refuses MonoBehaviour and ScriptableObject types and requires
            // FromJsonOverwrite for them; here any type is built, through its parameterless
            // constructor (private ones included) when it has one, or else uninitialized.
            var o = UnityContractResolver.New(type);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }

        /// <summary>Unity's rules: public or [SerializeField] fields, not [NonSerialized], readonly or static; no properties;
        /// nested types must be [Serializable]; no dictionaries, interfaces or other System collections.</summary>
        sealed class UnityContractResolver : DefaultContractResolver
        {
            internal static object New(Type t) =>
                t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.DefaultCreator = () => New(objectType);
                c.DefaultCreatorNonPublic = false;
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
            protected override JsonContract CreateContract(Type objectType)
            {
                // plain classes and structs are read field by field, never as lists, dictionaries or through converters of their own
                if (Serializable(objectType) && !objectType.IsPrimitive && !objectType.IsEnum && objectType != typeof(string) && !objectType.IsArray
                    && !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)) && !typeof(Object).IsAssignableFrom(objectType))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var r = new List<JsonProperty>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!EngineLoop.IsSerialized(f) || !Serializable(f.FieldType) || r.Any(p => p.PropertyName == f.Name)) continue;
                        var p = CreateProperty(f, memberSerialization);
                        p.Readable = p.Writable = true; p.Ignored = false;
                        p.ValueProvider = new NullAsEmpty(p.ValueProvider, f.FieldType);
                        // a nested class field already holding an instance is read into it (the game's loads rely on its injected fields)
                        if (f.FieldType.IsClass && f.FieldType != typeof(string) && !f.FieldType.IsArray && !f.FieldType.IsGenericType && !typeof(Object).IsAssignableFrom(f.FieldType))
                            p.ObjectCreationHandling = ObjectCreationHandling.Reuse;
                        var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
                        if (typeof(Object).IsAssignableFrom(f.FieldType)) p.Converter = s_Ref;
                        else if (et != null && typeof(Object).IsAssignableFrom(et)) p.ItemConverter = s_Ref;
                        r.Add(p);
                    }
                return r;
            }
            static readonly ObjectReferenceConverter s_Ref = new ObjectReferenceConverter();
            static bool Serializable(Type t) => EngineLoop.IsSerializableType(t);
        }

        /// <summary>As Unity writes them, a null string is "" and a null array or list is empty.</summary>
        sealed class NullAsEmpty : IValueProvider
        {
            readonly IValueProvider m_Inner; readonly Type m_Type;
            public NullAsEmpty(IValueProvider inner, Type type) { m_Inner = inner; m_Type = type; }
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
            /// <summary>
            /// A null field of a nested serializable class still gives null here and is written as
            /// null, whereas Unity, which has no null for such classes, writes a new instance with
            /// default field values.
            /// </summary>
            public object GetValue(object target) => m_Inner.GetValue(target) ?? (m_Type == typeof(string) ? "" :
                m_Type.IsArray ? Array.CreateInstance(m_Type.GetElementType(), 0) : m_Type.IsGenericType ? Activator.CreateInstance(m_Type) : null);
        }

        /// <summary>Object references are written as Unity does, {"instanceID":n}, and read back to the live object with that id.</summary>
        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject(); writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0); writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var j = JToken.Load(reader);
                int id = j.Type == JTokenType.Object ? (int?)j["instanceID"] ?? 0 : 0;
                if (id == 0) return null;
                return EngineLoop.FindAll(typeof(Object)).FirstOrDefault(o => o.GetInstanceID() == id && objectType.IsInstanceOfType(o)); // an id of another type reads as null
            }
        }
    }
}
