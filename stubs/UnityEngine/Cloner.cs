// Stand-in for Unity's Instantiate serialization (engine not available here): clones a hierarchy with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        internal static Transform TransformOf(Object o)
        {
            return o is GameObject go ? go.transform : ((Component)o).transform;
        }

        /// <summary>Clones the object's GameObject and its children; messages run once the clone is complete.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and components can be cloned here, while Unity's Instantiate also
            // copies other Objects such as ScriptableObjects.
            if (source == null)
            {
                throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            Runner.Hold();
            try
            {
                GameObject clone = CloneTree(source, map, sources);
                clone.name = source.name + "(Clone)";
                if (parent != null)
                {
                    clone.transform.SetParent(parent, false);
                }
                if (parent == null ? source.transform.parentTransform != null : worldPositionStays)
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
                foreach (Component c in sources)
                {
                    CopyFields(c, map[c], c.GetType(), map, 0);
                }
            }
            finally
            {
                Runner.Release();
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActive(source.activeSelf);
            go.transform.CopyLocal(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(copy);
                    map[c] = copy;
                    sources.Add(c);
                }
            }
            foreach (Transform child in source.transform.children)
            {
                Transform childClone = CloneTree(child.gameObject, map, sources).transform;
                childClone.parentTransform = go.transform;
                go.transform.children.Add(childClone);
            }
            return go;
        }

        /// <summary>Public or [SerializeField] instance fields of a type Unity serializes, from the type up to (not including) Component.</summary>
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found))
            {
                return found;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields pass this test and get copied, unlike Unity, which does not
                    // serialize readonly fields.
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fieldCache[type] = fields.ToArray();
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            return !t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly
                && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Structs of plain values only: copying the boxed value is enough.</summary>
        static bool Plain(Type t)
        {
            if (!plainCache.TryGetValue(t, out bool plain))
            {
                plain = true;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    plain &= ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != t && Plain(ft));
                }
                plainCache[t] = plain;
            }
            return plain;
        }

        /// <summary>What Unity's serializer does to a new component: null strings, arrays, lists and serializable objects are made empty.</summary>
        internal static void Fill(object target, Type type, int depth)
        {
            foreach (FieldInfo f in Fields(type))
            {
                Type t = f.FieldType;
                if (t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && Plain(t)))
                {
                    continue;
                }
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string))
                    {
                        value = "";
                    }
                    else if (t.IsArray)
                    {
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    }
                    else if (depth < 7)
                    {
                        value = New(t);
                        Fill(value, t, depth + 1);
                    }
                    f.SetValue(target, value);
                }
                else if (t.IsValueType)
                {
                    Fill(value, t, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static object New(Type type)
        {
            return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
        }

        static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(type))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object clone) ? clone : o;
                case string _:
                    return value;
                case UnityEventBase e:
                    return e.CloneFor(map);
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map, depth));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && Plain(type)) || depth >= 10)
            {
                return value;
            }
            object result = New(type);
            CopyFields(value, result, type, map, depth + 1);
            return result;
        }
    }
}
