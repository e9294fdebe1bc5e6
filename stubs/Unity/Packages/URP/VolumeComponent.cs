// Stand-in for UnityEngine.Rendering.VolumeComponent (SRP Core): base of the post-processing effects; a plain holder of parameters.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>A post-processing effect whose settings are its VolumeParameter fields.</summary>
    public class VolumeComponent : ScriptableObject
    {
        /// <summary>The component's parameter fields.</summary>
        internal IEnumerable<VolumeParameter> parameters =>
            GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType))
                .Select(f => (VolumeParameter)f.GetValue(this));
    }
}
