// Stand-in for SimpleJSON: JSON.Parse and JSONNode, with the parsing done by System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            using var doc = JsonDocument.Parse(text);
            return new JSONNode(doc.RootElement.Clone());
        }
    }

    // A node enumerates its members (an object) or its items (an array, with empty keys).
    public class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly JsonElement _element;

        internal JSONNode(JsonElement element) { _element = element; }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            if (_element.ValueKind == JsonValueKind.Object)
                foreach (var p in _element.EnumerateObject()) yield return new KeyValuePair<string, JSONNode>(p.Name, new JSONNode(p.Value));
            else if (_element.ValueKind == JsonValueKind.Array)
                foreach (var e in _element.EnumerateArray()) yield return new KeyValuePair<string, JSONNode>(string.Empty, new JSONNode(e));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// SimpleJSON's JSONNode also has key and index lookups and a Value property; this one can
        /// only be read by enumerating it or converting it to a string.
        /// </summary>
        public static implicit operator string(JSONNode node) =>
            node == null ? null : node._element.ValueKind == JsonValueKind.String ? node._element.GetString() : node._element.GetRawText();
    }
}
