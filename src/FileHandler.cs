using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes data as JSON files under Application.persistentDataPath. A list is written wrapped as
/// {"Items":[...]}, the shape JsonHelper.FromJson reads back.
/// </summary>
public static class FileHandler
{
    /// <summary>
    /// Overwrites the file if it exists.
    /// </summary>
    public static void SaveToJSON<T>(List<T> toSave, string filename)
    {
        string content = JsonUtility.ToJson(new Wrapper<T> { Items = toSave.ToArray() });
        File.WriteAllText(Path.Combine(Application.persistentDataPath, filename), content);
    }

    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
