// Stand-in for Unity's UnityEngine.JsonUtility (engine not available here): Unity's field rules over System.Text.Json.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializerOptions compact = CreateOptions(false);
        static JsonSerializerOptions pretty = CreateOptions(true);

        /// <summary>Public and [SerializeField] fields of serializable types only; no properties, no Object references.</summary>
        static JsonSerializerOptions CreateOptions(bool indented)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UnityFields);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver
            };
        }

        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            if (info.CreateObject == null && !info.Type.IsAbstract && !info.Type.IsInterface)
            {
                Type type = info.Type;
                info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type);
            }
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (!(info.Properties[i].AttributeProvider is FieldInfo field) || field.IsDefined(typeof(NonSerializedAttribute), false)
                    || typeof(Object).IsAssignableFrom(field.FieldType) || !Cloner.Serializable(field.FieldType))
                {
                    info.Properties.RemoveAt(i);
                }
            }
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(SerializeField), false) && !typeof(Object).IsAssignableFrom(field.FieldType) && Cloner.Serializable(field.FieldType))
                    {
                        JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                        property.Get = field.GetValue;
                        property.Set = field.SetValue;
                        info.Properties.Add(property);
                    }
                }
            }
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            // Any type goes straight to System.Text.Json, so an array or primitive at the top
            // level is written as its own JSON here, while Unity's JsonUtility only handles a
            // plain class or struct at the top level.
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonSerializer.Deserialize(json, type, compact);
        }
    }
}
