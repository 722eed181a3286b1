using System;
using System.Text;
using UnityEngine;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// The interface language, in front of NGUI's Localization: the codes of the languages there are (Keys), the
    /// localization keys their names are shown with (LanguageKeys) and the one in use. No language table ships, so
    /// English, whose texts are the keys themselves, is the only language; LanguagesLoaded and a first LanguageChanged
    /// are raised on Start, and LanguageChanged again whenever SetLanguage picks another language.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        public const string DefaultLanguage = "en";

        private const string LanguageKeyPrefix = "$MM_OptionsWindow_GENERAL_LANGUAGE_";

        public event LanguageChangeHandler LanguageChanged;
        public event LanguageChangeHandler LanguagesLoaded;

        private void Start()
        {
            LanguagesLoaded?.Invoke(this);
            LanguageChanged?.Invoke(this);
        }

        /// <summary>
        /// Takes a language code such as "en", with or without the quotes of a script literal; a code that is not
        /// among Keys leaves the language as it is.
        /// </summary>
        public void SetLanguage(string language)
        {
            string code = (language ?? string.Empty).Trim().Trim('\'', '"');
            int index = Array.FindIndex(Keys, k => k.Equals(code, StringComparison.OrdinalIgnoreCase));

            if (index < 0)
            {
                Debug.Log($"Language '{code}' is not available.");
                return;
            }

            if (index == CurrentLanguageIndex)
            {
                return;
            }

            CurrentLanguageIndex = index;
            LanguageChanged?.Invoke(this);
        }

        public string ToCommandLines()
        {
            StringBuilder commandLines = new StringBuilder();
            commandLines.AppendLine($"localization.language = r'{CurrentLanguage}'");
            return commandLines.ToString();
        }

        public string[] Keys { get; } = { DefaultLanguage };

        public string[] LanguageKeys { get; } = { LanguageKeyPrefix + DefaultLanguage };

        public int CurrentLanguageIndex { get; private set; }

        public string CurrentLanguage => Keys[CurrentLanguageIndex];
    }
}
