using NorneRex;
using Vintagestory.API.Common;

namespace NorneRex.Utilities;

/// <summary>
/// Extension methods for ICoreAPI to make it easier to get mod systems
/// </summary>
internal static class ApiExtensions
{
    /// <summary>
    /// Saves writing the generic ModLoader lookup for this mod's system at every call site.
    /// </summary>
    public static NorneRexModSystem GetThisModSystem(this ICoreAPI api)
    {
        return api.ModLoader.GetModSystem<NorneRexModSystem>();
    }
}
