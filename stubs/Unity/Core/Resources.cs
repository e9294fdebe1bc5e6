// Stand-in for UnityEngine.Resources: assets are JSON files under StandIn.Engine.ResourcesRoot,
// {"script": "ClassName", "field": value, ...}; referenced art and prefabs become named placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        private static JsonSerializer s_Serializer;

        /// <summary>The asset at ResourcesRoot/path.json (one instance per path), or null.</summary>
        public static T Load<T>(string path) where T : Object => LoadAsset(path) as T;

        /// <summary>The assets of type T at path.json and under the folder path (recursive), sorted by path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            // Unity searches every folder named Resources in the project; this stub reads only the
            // one ResourcesRoot folder, also takes a file path.json next to the folder of that
            // name, and returns the results sorted by ordinal path.
            string root = Path.Combine(Engine.ResourcesRoot, path);
            List<string> files = new List<string>();
            if (File.Exists(root + ".json"))
                files.Add(root + ".json");
            if (Directory.Exists(root))
                files.AddRange(Directory.GetFiles(root, "*.json", SearchOption.AllDirectories));
            List<string> paths = files
                .Select(f => Path.GetRelativePath(Engine.ResourcesRoot, f).Replace('\\', '/'))
                .Select(f => f.Substring(0, f.Length - ".json".Length))
                .OrderBy(p => p, StringComparer.Ordinal)
                .ToList();
            List<T> assets = new List<T>();
            foreach (string p in paths)
                if (LoadAsset(p) is T asset)
                    assets.Add(asset);
            return assets.ToArray();
        }

        /// <summary>The assets loaded so far that are of type T.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => s_Assets.Values.OfType<T>().ToArray();

        private static Object LoadAsset(string path)
        {
            path = path.Trim('/');
            if (s_Assets.TryGetValue(path, out Object cached))
                return cached;
            string file = Path.Combine(Engine.ResourcesRoot, path + ".json");
            if (!File.Exists(file))
                return null;
            JObject json = JObject.Parse(File.ReadAllText(file));
            string script = (string)json["script"];
            // The class is picked by its plain name through FindType, whereas a Unity asset names
            // its script by GUID, so two classes with the same name in different namespaces can
            // clash here.
            Type type = FindType(script);
            if (type == null || !typeof(Object).IsAssignableFrom(type))
            {
                Debug.LogError("Asset '" + path + "': no class '" + script + "'");
                return null;
            }
            Object asset = (Object)UnitySerialization.New(type);
            UnitySerialization.FillDefaults(asset);
            asset.name = Path.GetFileNameWithoutExtension(file);
            s_Assets[path] = asset;
            s_Serializer ??= CreateSerializer();
            using (JsonReader reader = json.CreateReader())
                s_Serializer.Populate(reader, asset);
            if (asset is ScriptableObject)
            {
                Engine.CallMessage(asset, "Awake");
                Engine.CallMessage(asset, "OnEnable");
            }
            return asset;
        }

        private static JsonSerializer CreateSerializer()
        {
            JsonSerializer serializer = JsonSerializer.Create(UnitySerialization.JsonSettings);
            serializer.Converters.Add(new ReferenceConverter());
            return serializer;
        }

        /// <summary>A class by name among the loaded assemblies, global namespace first.</summary>
        internal static Type FindType(string name)
        {
            if (name == null)
                return null;
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out Type cached))
                    return cached;
                List<Type> all = new List<Type>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        all.AddRange(assembly.GetTypes());
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        all.AddRange(e.Types.Where(t => t != null));
                    }
                }
                Type found = all.FirstOrDefault(t => t.Namespace == null && t.Name == name)
                             ?? all.FirstOrDefault(t => t.Name == name || t.FullName == name);
                if (found != null)
                    s_Types[name] = found;
                return found;
            }
        }

        /// <summary>An asset field's value: a ScriptableObject of the game is another asset's path; a GameObject is a
        /// name, or {"name": ..., "components": [...]}, giving a placeholder prefab; a component is a placeholder
        /// prefab's component; anything else (art) is a blank object with that name (or {"name": ..., fields}).</summary>
        private static Object Resolve(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null)
                return null;
            string key = type.FullName + ":" + token.ToString(Formatting.None);
            // Only references to the game's own ScriptableObjects, or ones typed as plain
            // ScriptableObject, load real assets; other UnityEngine objects (prefabs, components,
            // art) become blank placeholders, one per type and JSON text, so equal references
            // share one object, unlike Unity, which loads the referenced asset itself.
            if (typeof(ScriptableObject).IsAssignableFrom(type)
                && (type == typeof(ScriptableObject) || type.Assembly != typeof(Object).Assembly))
            {
                Object asset = LoadAsset((string)token);
                if (asset == null)
                    Debug.LogWarning("Asset not found: " + (string)token);
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            if (s_Placeholders.TryGetValue(key, out Object placeholder))
                return placeholder;
            if (type == typeof(GameObject))
            {
                if (token is JObject shape)
                {
                    placeholder = Engine.Prefab((string)shape["name"]);
                    // A component is its class name, or {"script": class name, field: value, ...}.
                    foreach (JToken c in shape["components"] ?? new JArray())
                    {
                        Type componentType = FindType(c is JObject values ? (string)values["script"] : (string)c);
                        if (componentType == null)
                            continue;
                        Component component = ((GameObject)placeholder).AddComponent(componentType);
                        if (c is JObject fields)
                            Populate(fields, component);
                    }
                }
                else
                    placeholder = Engine.Prefab((string)token);
            }
            else if (typeof(Component).IsAssignableFrom(type))
                placeholder = Engine.Prefab((string)token, type).GetComponent(type);
            else if (!type.IsAbstract)
            {
                // Art is its name, or {"name": name, field: value, ...} (e.g. an animator controller's clips).
                placeholder = (Object)UnitySerialization.New(type);
                UnitySerialization.FillDefaults(placeholder);
                if (token is JObject fields)
                    Populate(fields, placeholder);
                placeholder.name = token is JObject named ? (string)named["name"] : (string)token;
            }
            return s_Placeholders[key] = placeholder;
        }

        private static void Populate(JObject fields, object target)
        {
            using (JsonReader reader = fields.CreateReader())
                s_Serializer.Populate(reader, target);
        }

        private sealed class ReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                Resolve(JToken.Load(reader), objectType);

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                throw new NotSupportedException();
        }
    }
}
