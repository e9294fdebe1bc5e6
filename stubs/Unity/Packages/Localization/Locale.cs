// Stand-in for UnityEngine.Localization.Locale (Localization package): a language; only one (the keys' own) exists here.
namespace UnityEngine.Localization
{
    /// <summary>A language asset.</summary>
    public class Locale : ScriptableObject
    {
    }
}
