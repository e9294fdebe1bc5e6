// Stand-in for Unity's Instantiate: copies an object tree with the serialized fields of its components,
// pointing references inside the tree at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class Cloner
    {
        /// <summary>Clones a GameObject tree (or a component's GameObject, returning the matching component) or
        /// any other Object. With a parent the clone keeps the original's local position; place sets its world
        /// position and rotation. Awake/OnEnable of the clone run once it is complete.</summary>
        internal static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                Object copy = (Object)UnitySerialization.New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Engine.BeginDefer();
            try
            {
                List<Component[]> pairs = new List<Component[]>();
                GameObject root = CloneTree(source, map, pairs);
                root.name = source.name + "(Clone)";
                Transform t = root.m_Transform;
                if (parent != null)
                    t.SetParent(parent, false);
                else
                {
                    t.m_LocalPosition = source.m_Transform.position;
                    t.m_LocalRotation = source.m_Transform.rotation;
                }
                if (place)
                {
                    t.position = position;
                    t.rotation = rotation;
                }
                List<Component> clones = new List<Component>();
                foreach (Component[] pair in pairs)
                {
                    CopyFields(pair[0], pair[1], map);
                    clones.Add(pair[1]);
                }
                Engine.Refresh(clones);
                return (Object)map[original];
            }
            finally
            {
                Engine.EndDefer();
            }
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<Component[]> pairs)
        {
            GameObject go = new GameObject(source.name);
            if (source.m_Transform is RectTransform)
                go.ReplaceTransform(new RectTransform());
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            Transform from = source.m_Transform, to = go.m_Transform;
            to.m_LocalPosition = from.m_LocalPosition;
            to.m_LocalRotation = from.m_LocalRotation;
            to.m_LocalScale = from.m_LocalScale;
            map[source] = go;
            map[from] = to;
            pairs.Add(new Component[] { from, to });
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b)
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                go.m_Components.Add(copy);
                Engine.RegisterComponent(copy);
                map[c] = copy;
                pairs.Add(new[] { c, copy });
            }
            foreach (Transform child in from.m_Children)
            {
                GameObject childCopy = CloneTree(child.m_GameObject, map, pairs);
                childCopy.m_Transform.m_Parent = to;
                to.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in UnitySerialization.SerializedFields(from.GetType()))
                if (UnitySerialization.IsSerializableType(f.FieldType))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        /// <summary>Object references are remapped into the clone (or kept); lists, arrays and [Serializable]
        /// class instances are copied deeply; values are copied as they are.</summary>
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = value.GetType();
            // Structs are returned as they are, so a list or Object reference inside a serialized
            // struct stays shared with the original and is not remapped into the clone. Unity's
            // Instantiate serializes struct fields one by one, so such lists are copied and such
            // references are remapped.
            if (t.IsValueType || value is string)
                return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            object instance = UnitySerialization.New(t);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
