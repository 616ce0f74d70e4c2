// Stand-in for the Vintage Story API (not the game): the world's entity debug mode (extra block info for debugging).
namespace Vintagestory.API.Common
{
    public partial interface IWorldAccessor
    {
        bool EntityDebugMode { get; }
    }
}
