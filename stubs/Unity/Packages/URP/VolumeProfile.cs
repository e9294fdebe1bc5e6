// Stand-in for UnityEngine.Rendering.VolumeProfile (SRP Core): the list of a volume's override components.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A set of volume components, at most one of each type.</summary>
    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c is T found)
                {
                    component = found;
                    return true;
                }
            }
            component = null;
            return false;
        }

        /// <summary>Adds a component of type T; overrides sets every parameter's overrideState.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = ScriptableObject.CreateInstance<T>();
            foreach (VolumeParameter parameter in component.parameters) parameter.overrideState = overrides;
            components.Add(component);
            return component;
        }
    }
}
