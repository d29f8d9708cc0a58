// Stand-in for the Smart Localization plug-in (namespace SmartLocalization): reads the game's language files
// Localization/<code>.txt (one KEY=text a line) from the folder of the running program.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        static LanguageManager instance;
        public static LanguageManager Instance { get { return instance ?? (instance = new LanguageManager()); } }

        static LanguageManager() { Host.Resetting += () => instance = null; }

        /// <summary>The language picked at start: the system language when it is Spanish, else English.</summary>
        public string defaultLanguage;
        Dictionary<string, string> texts;

        LanguageManager()
        {
            defaultLanguage = Application.systemLanguage == SystemLanguage.Spanish ? "es" : "en";
            ChangeLanguage(defaultLanguage);
        }

        public void ChangeLanguage(string languageCode)
        {
            texts = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Localization", languageCode + ".txt")))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) texts[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
        }

        /// <summary>The text of key in the current language, or null when the language has no such key.</summary>
        public string GetTextValue(string key)
        {
            string text;
            return texts.TryGetValue(key, out text) ? text : null;
        }
    }
}
