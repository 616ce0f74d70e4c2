// Stand-in for the Vintage Story API (not the game): world members the HUD clock calls (seed, land claims, block search, month).
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial interface IWorldAccessor
    {
        int Seed { get; }
        ILandClaimAPI Claims { get; }
    }

    public partial interface IBlockAccessor
    {
        /// <summary>Calls onBlock for every block from minPos to maxPos (both inclusive) until it returns false.</summary>
        void SearchBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null);
    }

    public partial interface IGameCalendar
    {
        EnumMonth MonthName { get; }
    }

    public enum EnumMonth { January, February, March, April, May, June, July, August, September, October, November, December }

    public interface ILandClaimAPI
    {
        /// <summary>The claims whose areas hold pos.</summary>
        LandClaim[] Get(BlockPos pos);
    }

    public class LandClaim
    {
        public List<Cuboidi> Areas = new List<Cuboidi>();
        public string LastKnownOwnerName;

        public bool PositionInside(BlockPos pos) => Areas.Any(area => area.Contains(pos));
    }
}
