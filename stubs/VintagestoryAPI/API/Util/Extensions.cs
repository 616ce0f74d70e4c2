// Stand-in for the Vintage Story API (not the game): the Util namespace, which galvolor imports.
namespace Vintagestory.API.Util
{
    public static partial class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, T value) => array.Concat(new[] { value }).ToArray();
    }
}
