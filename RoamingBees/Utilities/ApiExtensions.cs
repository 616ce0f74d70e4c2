/*
 * Extension shortcuts that fetch the plant-position registry and the main mod system from an
 * ICoreAPI's mod loader.
 */
using Vintagestory.API.Common;

namespace RoamingBees.Utilities;

internal static class ApiExtensions
{
    public static PlantPositionRegistryModSystem GetPlantPositionRegistry(this ICoreAPI api) => api.ModLoader.GetModSystem<PlantPositionRegistryModSystem>(true);
    public static RoamingBeesModSystem GetRoamingBeesModSystem(this ICoreAPI api) => api.ModLoader.GetModSystem<RoamingBeesModSystem>(true);
}
