// Stand-in for the Vintage Story API (not the game): translations read from each domain's lang/en.json, and the data paths.
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Config
{
    public static partial class Lang
    {
        private static readonly Dictionary<string, Dictionary<string, string>> byDomain = new();

        /// <summary>Adds the entries of a domain's en.json (the host calls this while loading assets).</summary>
        public static void Load(string domain, string json)
        {
            if (!byDomain.TryGetValue(domain, out var entries)) byDomain[domain] = entries = new();
            foreach (var (key, value) in JObject.Parse(json)) entries[key] = value?.ToString();
        }

        /// <summary>"domain:key" looks in that domain; a key without domain looks in game first, then in every mod domain.</summary>
        public static string Get(string key, params object[] args)
        {
            string value = Lookup(key);
            if (value == null) return key;
            return args == null || args.Length == 0 ? value : string.Format(value, args);
        }

        private static string Lookup(string key)
        {
            int colon = key.IndexOf(':');
            if (colon > 0 && byDomain.TryGetValue(key.Substring(0, colon), out var inDomain))
            {
                return inDomain.TryGetValue(key.Substring(colon + 1), out var found) ? found : null;
            }
            if (byDomain.TryGetValue("game", out var game) && game.TryGetValue(key, out var gameValue)) return gameValue;
            foreach (var entries in byDomain.Values)
            {
                if (entries.TryGetValue(key, out var value)) return value;
            }
            return null;
        }
    }

    public static partial class GamePaths
    {
        /// <summary>The game's data folder; the host sets it (a test uses a temporary folder).</summary>
        public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "VintagestoryData");
        public static string ModConfig => Path.Combine(DataPath, "ModConfig");
    }
}

namespace Vintagestory.API.Config
{
    public static partial class Lang
    {
        /// <summary>Forgets every entry (the host reloads them for each game it starts).</summary>
        public static void Clear() => byDomain.Clear();
    }
}
