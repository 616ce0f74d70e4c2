// Stand-in for the Vintage Story API (not the game): attribute trees kept as a dictionary of values.
namespace Vintagestory.API.Datastructures
{
    public partial interface ITreeAttribute
    {
        object this[string key] { get; set; }
        int Count { get; }
        bool HasAttribute(string key);
        void RemoveAttribute(string key);
        string GetString(string key, string defaultValue = null);
        void SetString(string key, string value);
        int GetInt(string key, int defaultValue = 0);
        void SetInt(string key, int value);
        float GetFloat(string key, float defaultValue = 0);
        void SetFloat(string key, float value);
        double GetDouble(string key, double defaultValue = 0);
        void SetDouble(string key, double value);
        bool GetBool(string key, bool defaultValue = false);
        void SetBool(string key, bool value);
        ITreeAttribute GetTreeAttribute(string key);
        ITreeAttribute Clone();
    }

    public partial class TreeAttribute : ITreeAttribute
    {
        protected readonly Dictionary<string, object> values = new();

        public object this[string key] { get => values.TryGetValue(key, out var v) ? v : null; set => values[key] = value; }
        public int Count => values.Count;
        public IEnumerable<string> Keys => values.Keys;
        public bool HasAttribute(string key) => values.ContainsKey(key);
        public void RemoveAttribute(string key) => values.Remove(key);

        private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public void SetString(string key, string value) => values[key] = value;
        /// <summary>
        /// Any non-string convertible value is converted here, so a stored double 2.6 reads as 3
        /// because Convert.ToInt32 rounds. The game's GetInt reads only int attributes and leaves
        /// cross-type conversion to GetAsInt.
        /// </summary>
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v != null && v is not string && v is IConvertible ? Convert.ToInt32(v) : defaultValue;
        public void SetInt(string key, int value) => values[key] = value;
        public float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out var v) && v is IConvertible && v is not string ? Convert.ToSingle(v) : defaultValue;
        public void SetFloat(string key, float value) => values[key] = value;
        public double GetDouble(string key, double defaultValue = 0) => values.TryGetValue(key, out var v) && v is IConvertible && v is not string ? Convert.ToDouble(v) : defaultValue;
        public void SetDouble(string key, double value) => values[key] = value;
        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public void SetBool(string key, bool value) => values[key] = value;
        public ITreeAttribute GetTreeAttribute(string key) => Get<ITreeAttribute>(key, null);

        public ITreeAttribute Clone()
        {
            var copy = new TreeAttribute();
            foreach (var (key, value) in values) copy.values[key] = value is ITreeAttribute tree ? tree.Clone() : value is ICloneable c ? c.Clone() : value;
            return copy;
        }

        /// <summary>Whether both trees hold the same keys with equal values (used to tell stacks apart).</summary>
        public bool ValuesEqual(ITreeAttribute other)
        {
            if (other is not TreeAttribute o || o.values.Count != values.Count) return false;
            foreach (var (key, value) in values)
            {
                if (!o.values.TryGetValue(key, out var ov)) return false;
                if (value is TreeAttribute t ? !t.ValuesEqual(ov as ITreeAttribute) : !Equals(value, ov)) return false;
            }
            return true;
        }
    }
}
