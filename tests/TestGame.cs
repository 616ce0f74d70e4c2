using Vintagestory.Host;
using Xunit;

// The host and the mods keep static state (translations, data path, Harmony patches): one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each call gets a new GUID folder, so no two games share world or config files.
    /// </summary>
    internal static class TestGame
    {
        /// <summary>Starts the host on the built mods of these repository folders, with a fresh data folder.</summary>
        public static GameHost Start(params string[] repositoryFolders) =>
            GameHost.Start(Path.Combine(Path.GetTempPath(), "vsmods-tests", Guid.NewGuid().ToString("N")), repositoryFolders.Select(GameHost.ModFolder).ToArray());
    }
}
