// Stand-in for the Unity engine's serialization, as Instantiate uses it: copies the serialized fields
// (public or [SerializeField], not static, not [NonSerialized]) of a component to its clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] f)) return f;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((fi.IsPublic || fi.IsDefined(typeof(SerializeField))) && !fi.IsNotSerialized && !fi.IsInitOnly && Serializable(fi.FieldType))
                        list.Add(fi);
            return _fields[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            // A list or array whose elements are themselves lists or arrays still counts as
            // serializable here, while Unity does not serialize such nested collections.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsDefined(typeof(SerializableAttribute)) && !t.IsInterface && !t.IsAbstract && t != typeof(object));
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo fi in Fields(src.GetType())) fi.SetValue(dst, Copy(fi.GetValue(src), fi.FieldType, map));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            // A null field stays null in the clone, while Unity's serializer gives a null field of
            // a [Serializable] class a new instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object c) ? c : o;
            if (value is string || type.IsPrimitive || type.IsEnum || type.IsValueType) return value;
            if (value is Array a)
            {
                Type et = type.GetElementType();
                Array n = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), et, map), i);
                return n;
            }
            if (value is IList l && type.IsGenericType)
            {
                Type et = type.GetGenericArguments()[0];
                var n = (IList)Activator.CreateInstance(type);
                foreach (object x in l) n.Add(Copy(x, et, map));
                return n;
            }
            object copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
