// Stand-in for the Vintage Story API (not the game): "domain:path" names of blocks, items and assets.
namespace Vintagestory.API.Common
{
    public partial class AssetLocation : IEquatable<AssetLocation>
    {
        public const string GameDomain = "game";

        public string Domain { get; set; }
        public string Path { get; set; }

        public AssetLocation(string domainAndPath)
        {
            int colon = domainAndPath.IndexOf(':');
            Domain = colon < 0 ? GameDomain : domainAndPath.Substring(0, colon).ToLowerInvariant();
            Path = colon < 0 ? domainAndPath : domainAndPath.Substring(colon + 1);
        }

        public AssetLocation(string domain, string path)
        {
            Domain = (domain ?? GameDomain).ToLowerInvariant();
            Path = path;
        }

        public static AssetLocation Create(string domainAndPath, string defaultDomain = GameDomain) =>
            domainAndPath.Contains(':') ? new AssetLocation(domainAndPath) : new AssetLocation(defaultDomain, domainAndPath);

        public AssetLocation Clone() => new AssetLocation(Domain, Path);

        public bool Equals(AssetLocation other) => other is not null && Domain == other.Domain && Path == other.Path;
        public override bool Equals(object obj) => obj is AssetLocation other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Domain, Path);
        public override string ToString() => Domain + ":" + Path;
        public static bool operator ==(AssetLocation a, AssetLocation b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(AssetLocation a, AssetLocation b) => !(a == b);
        public static implicit operator string(AssetLocation loc) => loc?.ToString();
    }
}
