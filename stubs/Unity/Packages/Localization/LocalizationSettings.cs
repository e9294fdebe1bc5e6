// Stand-in for UnityEngine.Localization.Settings.LocalizationSettings / LocalizedStringDatabase (Localization
// package): no tables are loaded, so every entry reads as its own key (e.g. "Year").
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Settings
{
    /// <summary>What to do when the locale lacks an entry.</summary>
    public enum FallbackBehavior
    {
        UseProjectSettings,
        DontUseFallback,
        UseFallback
    }

    /// <summary>The project's localization settings.</summary>
    public class LocalizationSettings : ScriptableObject
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    /// <summary>The string tables.</summary>
    public class LocalizedStringDatabase
    {
        /// <summary>Returns the entry's key: the keys are the game's own (English) words.</summary>
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings,
            params object[] arguments)
        {
            return tableEntryReference.Key;
        }
    }
}
