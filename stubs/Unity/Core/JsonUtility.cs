// Stand-in for UnityEngine.JsonUtility: the public and [SerializeField] fields of [Serializable] types, by name.
using System;
using Newtonsoft.Json;
using StandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>A new T with the fields the JSON names; others keep their constructor values.</summary>
        public static T FromJson<T>(string json)
        {
            object result = UnitySerialization.New(typeof(T));
            JsonConvert.PopulateObject(json, result, UnitySerialization.JsonSettings);
            return (T)result;
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, UnitySerialization.JsonSettings);
    }
}
