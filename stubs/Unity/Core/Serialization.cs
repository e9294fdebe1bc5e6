// Stand-in for Unity's serialization rules, shared by Instantiate, asset loading, JsonUtility and
// StandIn.Engine.SetField: a field is serialized when it is public or [SerializeField], not static,
// readonly or [NonSerialized], and of a type Unity serializes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class UnitySerialization
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// These settings expose every serialized field, including UnityEngine.Object references,
        /// so Json.NET writes a referenced object's own fields as a nested JSON object, where
        /// Unity's JsonUtility writes only an instance ID for it.
        /// </summary>
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        /// <summary>The serialized fields of a type, base class fields first (inherited private ones included).</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
                    return cached;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                List<FieldInfo> fields = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                            fields.Add(f);
                return s_Fields[type] = fields.ToArray();
            }
        }

        /// <summary>Types Unity serializes: primitives, enums, strings, Object references, List&lt;T&gt; and
        /// one-dimensional arrays of those, and [Serializable] classes and structs of the game or the engine.</summary>
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsListElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsListElement(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition)
                return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsListElement(Type t) =>
            !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        internal static FieldInfo FindField(Type type, string name)
        {
            foreach (FieldInfo f in SerializedFields(type))
                if (f.Name == name)
                    return f;
            return null;
        }

        /// <summary>Creates an instance with its default constructor (any visibility), or without one.</summary>
        internal static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>Like Unity's serializer, leaves no serialized string, list, array or nested class null.</summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || !IsSerializableType(t) || f.GetValue(target) != null)
                    continue;
                if (t == typeof(string))
                    f.SetValue(target, "");
                else if (t.IsArray)
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(t))
                    f.SetValue(target, Activator.CreateInstance(t));
                else if (depth < 7)
                {
                    object nested = New(t);
                    FillDefaults(nested, depth + 1);
                    f.SetValue(target, nested);
                }
            }
        }

        /// <summary>Reads and writes exactly the serialized fields, by their C# names.</summary>
        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                // Unity's serializer does not save properties, and neither does this list: it
                // holds only fields.
                foreach (FieldInfo f in SerializedFields(objectType))
                    if (IsSerializableType(f.FieldType))
                        members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
