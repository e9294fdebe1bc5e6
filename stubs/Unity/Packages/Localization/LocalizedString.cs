// Stand-in for UnityEngine.Localization.LocalizedReference / LocalizedString (Localization package): a table
// reference whose text comes from LocalizationSettings.StringDatabase.
using System;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>Points at one entry of one string table.</summary>
    [Serializable]
    public class LocalizedReference
    {
        public TableReference TableReference { get; set; }

        public TableEntryReference TableEntryReference { get; set; }
    }

    /// <summary>A localized text; StringChanged subscribers get the text once when they subscribe.</summary>
    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        public delegate void ChangeHandler(string value);

        private ChangeHandler changeHandlers;

        public event ChangeHandler StringChanged
        {
            add
            {
                changeHandlers += value;
                value(GetLocalizedString());
            }
            remove => changeHandlers -= value;
        }

        public string GetLocalizedString()
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);
        }
    }
}
