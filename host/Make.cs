using System;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Creates the objects a scene file would hold: plain objects, UI objects, texts, buttons and
    /// input fields, and sets serialized fields the way the editor would.
    /// </summary>
    public static class Make
    {
        public static GameObject Obj(string name, Transform parent = null, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A UI object: it has a RectTransform like everything under a Canvas.</summary>
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            TextMeshProUGUI label = Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, string label)
        {
            GameObject go = Ui(name, parent, typeof(Image), typeof(Button));
            Text("Text", go.transform, label);
            return go.GetComponent<Button>();
        }

        /// <summary>An input field whose typed text shows in its child "Text".</summary>
        public static TMP_InputField Input(string name, Transform parent)
        {
            GameObject go = Ui(name, parent, typeof(Image), typeof(TMP_InputField));
            TMP_InputField field = go.GetComponent<TMP_InputField>();
            field.textComponent = Text("Text", go.transform);
            return field;
        }

        public static Slider Slider(string name, Transform parent)
        {
            return Ui(name, parent, typeof(Slider)).GetComponent<Slider>();
        }

        /// <summary>A panel shown and hidden through its CanvasGroup.</summary>
        public static CanvasGroup Panel(string name, Transform parent, bool visible = false)
        {
            CanvasGroup group = Ui(name, parent, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            group.alpha = visible ? 1 : 0;
            group.interactable = visible;
            group.blocksRaycasts = visible;
            return group;
        }

        /// <summary>Sets serialized fields by name, as the scene file would.</summary>
        public static T Set<T>(T target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields) Engine.SetField(target, field, value);
            return target;
        }

        /// <summary>A blank art asset (a sound or a picture) with its name, in place of the missing art.</summary>
        public static T Art<T>(string name) where T : UnityEngine.Object
        {
            T art = (T)Activator.CreateInstance(typeof(T), true);
            art.name = name;
            return art;
        }

        /// <summary>A prefab: an object outside the scene that the code instantiates.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            return Engine.Prefab(name, components);
        }
    }
}
