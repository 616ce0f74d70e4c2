// Stand-in for the Vintage Story API (not the game): clearing, enumerating and reading any number as an int.
using System.Collections;

namespace Vintagestory.API.Datastructures
{
    public partial class TreeAttribute : IEnumerable<KeyValuePair<string, object>>
    {
        public void Clear() => values.Clear();

        /// <summary>The value as an int whatever number type (or numeric text) it was stored as.</summary>
        public int GetAsInt(string key, int defaultValue = 0)
        {
            if (!values.TryGetValue(key, out var v) || v == null) return defaultValue;
            if (v is string text) return int.TryParse(text, out int parsed) ? parsed : defaultValue;
            return v is IConvertible ? Convert.ToInt32(v) : defaultValue;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
