// Stand-in for namespaces the game imports but uses nothing from (UIElements, Serialization, Assertions,
// PlayerLoop, Collections.LowLevel.Unsafe, Localization.Components): one internal type each so the `using` compiles.
namespace UnityEngine.UIElements
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Serialization
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.PlayerLoop
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Localization.Components
{
    internal static class NamespacePlaceholder
    {
    }
}
