// Stand-in for the Vintage Story API (not the game): read access to JSON data, backed by Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures
{
    public partial class JsonObject
    {
        public JToken Token { get; }

        public JsonObject(JToken token) { Token = token; }

        public JsonObject this[string key] => new JsonObject(Token is JObject obj ? obj[key] : null);
        public bool Exists => Token != null && Token.Type != JTokenType.Null;

        public string AsString(string defaultValue = null) => Exists ? Token.ToObject<string>() : defaultValue;
        public int AsInt(int defaultValue = 0) => TryValue(defaultValue);
        public float AsFloat(float defaultValue = 0) => TryValue(defaultValue);
        public T AsObject<T>(T defaultValue = default) => Exists ? Token.ToObject<T>() : defaultValue;

        private T TryValue<T>(T defaultValue)
        {
            if (!Exists) return defaultValue;
            try { return Token.ToObject<T>(); } catch (Exception) { return defaultValue; }
        }

        public override string ToString() => Token?.ToString();
    }
}
