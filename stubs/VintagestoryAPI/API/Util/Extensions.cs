// Stand-in for the Vintage Story API (not the game): the Util namespace, which galvolor imports and uses nothing of.
namespace Vintagestory.API.Util
{
    public static partial class ArrayExtensions
    {
    }
}
