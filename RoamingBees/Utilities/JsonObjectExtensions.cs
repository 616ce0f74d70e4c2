using System.Numerics;
using Vintagestory.API.Datastructures;

namespace RoamingBees.Utilities;

public static class JsonObjectExtensions
{
    /// <summary>
    /// Reads a map of facing (or "*" for any facing) to [x, y, z], e.g. { "north": [0.5, 0.2, 0.9], "*": [0.5, 0.2, 0.5] }.
    /// Returns null when the property is not an object; arrays of another length than three are skipped, and an entry that is not an array of numbers throws.
    /// </summary>
    public static Dictionary<string, Vector3>? ParseVector3Map(this JsonObject json)
    {
        // A null JsonObject also returns null here instead of throwing.
        if (json?.Token is not Newtonsoft.Json.Linq.JObject map)
        {
            return null;
        }

        // An object whose entries are all skipped yields an empty map, not null.
        var result = new Dictionary<string, Vector3>();
        foreach (var (facing, value) in map)
        {
            var xyz = new JsonObject(value).AsObject<float[]?>(null);
            if (xyz?.Length == 3)
            {
                result[facing] = new Vector3(xyz[0], xyz[1], xyz[2]);
            }
        }

        return result;
    }
}
