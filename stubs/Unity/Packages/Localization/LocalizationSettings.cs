// Stand-in for UnityEngine.Localization.Settings.LocalizationSettings / LocalizedStringDatabase (Localization
// package): the string tables are StringTable assets under Resources/Localization, in the game's one language.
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
        /// <summary>The entry's text from its table; like Unity, a missing table or entry gives a "No translation
        /// found" text.</summary>
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings,
            params object[] arguments)
        {
            StringTable table = Resources.Load<StringTable>("Localization/" + tableReference.TableCollectionName);
            return table?.GetText(tableEntryReference.Key)
                   ?? $"No translation found for '{tableEntryReference.Key}' in {tableReference.TableCollectionName}";
        }
    }
}
