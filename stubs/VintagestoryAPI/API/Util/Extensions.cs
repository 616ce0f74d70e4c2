// Stand-in for the Vintage Story API (not the game): small helpers of the Util namespace.
namespace Vintagestory.API.Util
{
    public static partial class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, T value) => array.Concat(new[] { value }).ToArray();
    }
}
