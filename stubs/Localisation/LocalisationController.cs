// Stand-in for the Localisation package's LocalisationController: strings of every language from
// Resources/Localisation.json, { "en": { "KEY": "text", ... }, "fr": { ... }, ... }.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Localisation
{
    public class LocalisationController
    {
        private const string kDataPath = "Localisation";
        private const string kFallbackLanguage = "en";

        private static LocalisationController _instance;
        public static LocalisationController instance => _instance ??= new LocalisationController();

        private Dictionary<string, Dictionary<string, string>> _strings = new Dictionary<string, Dictionary<string, string>>();

        public string currentLanguage { get; set; } = kFallbackLanguage;

        public bool IsLoaded { get; private set; }

        public void Load()
        {
            var asset = Resources.Load<TextAsset>(kDataPath);
            if (asset == null || string.IsNullOrWhiteSpace(asset.text))
            {
                Debug.LogError("Localisation: no strings in Resources/" + kDataPath);
                _strings = new Dictionary<string, Dictionary<string, string>>();
            }
            else
            {
                _strings = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(asset.text);
            }
            IsLoaded = true;
        }

        public string GetString(string key) => GetString(key, currentLanguage);

        // A key missing from the language falls back to English, then to the key itself.
        public string GetString(string key, string language)
        {
            if (!IsLoaded) Load();
            if (string.IsNullOrEmpty(key)) return string.Empty;
            if (Find(language, key, out var text) || Find(kFallbackLanguage, key, out text)) return text;
            Debug.LogWarning($"Localisation: no text for '{key}' ({language})");
            return key;
        }

        private bool Find(string language, string key, out string text)
        {
            text = null;
            return language != null && _strings.TryGetValue(language, out var table) && table.TryGetValue(key, out text);
        }
    }
}
