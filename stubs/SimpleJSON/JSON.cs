// Stand-in of the SimpleJSON library, with what the scripts call only; parsing is handed on to System.Text.Json.
// A missing position or name, or the wrong kind of node, gives an empty node: null text, 0, false.
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonDocument.Parse(aJSON).RootElement);
    }

    public class JSONNode
    {
        readonly JsonElement element;

        internal JSONNode(JsonElement element) { this.element = element; }

        public JSONNode this[int aIndex] =>
            new JSONNode(element.ValueKind == JsonValueKind.Array && aIndex >= 0 && aIndex < element.GetArrayLength() ? element[aIndex] : default);

        public JSONNode this[string aKey] =>
            new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out var value) ? value : default);

        public int Count =>
            element.ValueKind == JsonValueKind.Array ? element.GetArrayLength()
            : element.ValueKind == JsonValueKind.Object ? element.EnumerateObject().Count() : 0;

        public bool AsBool => element.ValueKind == JsonValueKind.True;
        public int AsInt => (int)AsDouble;
        public float AsFloat => (float)AsDouble;
        double AsDouble => double.TryParse(this, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        // A string's text, a number's or another value's JSON text; null for an empty node.
        public static implicit operator string(JSONNode d) =>
            d == null || d.element.ValueKind == JsonValueKind.Undefined ? null
            : d.element.ValueKind == JsonValueKind.String ? d.element.GetString() : d.element.GetRawText();
    }
}
