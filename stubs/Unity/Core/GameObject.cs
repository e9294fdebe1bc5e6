// Stand-in for UnityEngine.GameObject: components, activity, tags and scene-wide lookups.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab;
        internal bool m_DontDestroyOnLoad;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Engine.RegisterObject(this);
            AttachTransform(new Transform());
        }

        /// <summary>Adds the listed components in order; a RectTransform among them becomes the transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.RegisterObject(this);
            AttachTransform(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type type in components)
                if (type != typeof(Transform) && type != typeof(RectTransform))
                    AddComponent(type);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy =>
            m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        public string tag
        {
            get => m_Tag;
            // Any string is accepted as a tag in this stub, unlike Unity, which throws when the
            // tag is not defined in the project's tag list.
            set => m_Tag = value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>Runs OnEnable/OnDisable (and a first Awake) of the components whose activity changes.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            Engine.HierarchyChanged(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the [RequireComponent] types it lacks first; Awake/OnEnable follow at once on an active scene object.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
                return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                if (!(m_Transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
            // No [DisallowMultipleComponent] check is made here, so a second such component is
            // simply added, unlike Unity, which refuses it.
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            UnitySerialization.FillDefaults(component);
            Engine.RegisterComponent(component);
            Engine.Refresh(new List<Component> { component });
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>Depth first, this object first; inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(m_Transform, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.m_GameObject.activeInHierarchy)
                return;
            foreach (Component c in t.m_GameObject.m_Components)
                if (c is T typed)
                    found.Add(typed);
            foreach (Transform child in t.m_Children.ToArray())
                CollectInChildren(child, includeInactive, found);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] found = GetComponentsInParent<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>This object first, then its ancestors; inactive objects only when asked.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy)
                    continue;
                foreach (Component c in t.m_GameObject.m_Components)
                    if (c is T typed)
                        found.Add(typed);
            }
            return found.ToArray();
        }

        /// <summary>An active scene object by name, or by a path "a/b" ("/a/b" starts at a root).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                Transform t = go.m_Transform;
                bool match = true;
                for (int i = parts.Length - 1; i >= 0 && match; i--, t = t?.m_Parent)
                    match = t != null && t.name == parts[i];
                if (match && name.StartsWith("/") && t != null)
                    match = false;
                if (match)
                    return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined simply finds nothing in this stub, unlike Unity, which
            // throws a UnityException for it.
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy && go.m_Tag == tag)
                    return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // As in FindWithTag, an undefined tag gives an empty array here instead of Unity's
            // exception.
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy && go.m_Tag == tag)
                    found.Add(go);
            return found.ToArray();
        }

        internal void AttachTransform(Transform transform)
        {
            transform.m_GameObject = this;
            m_Transform = transform;
            m_Components.Insert(0, transform);
        }

        /// <summary>Swaps the Transform for a RectTransform in place (same parent, children and values).</summary>
        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.m_GameObject = this;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = replacement;
            replacement.m_Children.AddRange(old.m_Children);
            foreach (Transform child in replacement.m_Children)
                child.m_Parent = replacement;
            m_Components[m_Components.IndexOf(old)] = replacement;
            m_Transform = replacement;
            old.m_Destroyed = true;
        }
    }
}
