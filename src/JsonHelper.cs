using System;
using UnityEngine;

/// <summary>
/// Reads a JSON array with JsonUtility, which cannot read a bare top-level array: the caller wraps
/// it as {"Items":[...]} first.
/// </summary>
public static class JsonHelper
{
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.Items;
    }

    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
