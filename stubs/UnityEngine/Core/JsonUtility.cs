// Stand-in for the Unity engine: JsonUtility, written over Newtonsoft.Json with the engine's rules: public and
// [SerializeField] fields only (no properties), of [Serializable] types, no dictionaries or polymorphism, names
// and converters of Newtonsoft attributes ignored, nulls written as empty values, enums as numbers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            EqualityComparer = ReferenceEqualityComparer.Instance,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MaxDepth = 64,
            FloatParseHandling = FloatParseHandling.Double,
            DateParseHandling = DateParseHandling.None
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || typeof(System.Collections.IEnumerable).IsAssignableFrom(t))
                return "{}";
            using (var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                s_Serializer.Serialize(writer, obj);
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            CheckObject(json);
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                    return s_Serializer.Deserialize(reader, type);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            CheckObject(json);
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                    s_Serializer.Populate(reader, objectToOverwrite);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static void CheckObject(string json)
        {
            if (!json.TrimStart().StartsWith("{"))
                throw new ArgumentException("JSON must represent an object type.");
        }

        // ---- the engine's rules for what is serialized ----

        private static readonly Type[] EngineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object), typeof(ValueType) };

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        private static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) return true;
            if (t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsAbstract || t.IsInterface || t == typeof(object) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            if (t.Assembly == typeof(JsonUtility).Assembly && t.IsValueType) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t);
        }

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && !EngineBases.Contains(t); t = t.BaseType) chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType))
                        fields.Add(f);
            return fields;
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                contract.Converter = null;
                contract.OnSerializingCallbacks.Clear();
                contract.OnSerializedCallbacks.Clear();
                contract.OnDeserializingCallbacks.Clear();
                contract.OnDeserializedCallbacks.Clear();
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                if (contract is JsonObjectContract oc)
                {
                    oc.OverrideCreator = null;
                    oc.CreatorParameters.Clear();
                    oc.ExtensionDataGetter = null;
                    oc.ExtensionDataSetter = null;
                    oc.ItemRequired = Required.Default;
                    if (!objectType.IsAbstract && !objectType.IsInterface)
                        oc.DefaultCreator = () => objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(objectType, true)
                            : RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var props = new List<JsonProperty>();
                foreach (FieldInfo f in SerializedFields(type))
                {
                    JsonProperty p = base.CreateProperty(f, MemberSerialization.Fields);
                    p.PropertyName = f.Name;
                    p.UnderlyingName = f.Name;
                    p.Ignored = false;
                    p.Readable = true;
                    p.Writable = true;
                    p.Converter = typeof(Object).IsAssignableFrom(f.FieldType) ? ObjectReferenceConverter.Instance : null;
                    p.ItemConverter = null;
                    p.Required = Required.Default;
                    p.NullValueHandling = NullValueHandling.Include;
                    p.DefaultValueHandling = DefaultValueHandling.Include;
                    p.ShouldSerialize = null;
                    p.ShouldDeserialize = null;
                    p.TypeNameHandling = null;
                    p.IsReference = false;
                    p.ValueProvider = new EmptyForNullValueProvider(f);
                    props.Add(p);
                }
                return props;
            }
        }

        // The engine writes no nulls: a missing string is "", a missing list [], a missing object its defaults.
        private sealed class EmptyForNullValueProvider : IValueProvider
        {
            private readonly FieldInfo m_Field;

            public EmptyForNullValueProvider(FieldInfo field) { m_Field = field; }

            public void SetValue(object target, object value) => m_Field.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = m_Field.GetValue(target);
                if (value != null) return value;
                Type t = m_Field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (typeof(Object).IsAssignableFrom(t) || SerializedFields(t).Any(f => f.FieldType == t)) return null;
                return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // Engine objects are written as their instance id and never read back into new objects.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue((value as Object)?.GetInstanceID() ?? 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Newtonsoft.Json.Linq.JToken.Load(reader);
                return existingValue;
            }
        }
    }
}
