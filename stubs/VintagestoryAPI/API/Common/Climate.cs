// Stand-in for the Vintage Story API (not the game): climate and wind as the host sets them.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumGetClimateMode { NowValues, ForSuppliedDate_TemperatureOnly }

    public partial class ClimateCondition
    {
        /// <summary>Degrees Celsius.</summary>
        public float Temperature;
        public float WorldGenTemperature;
        /// <summary>0 (dry) to 1 (downpour).</summary>
        public float Rainfall;
        public float WorldgenRainfall;
    }

    public partial interface IBlockAccessor
    {
        ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode = EnumGetClimateMode.NowValues, double totalDays = 0);
        Vec3d GetWindSpeedAt(BlockPos pos);
        Vec3d GetWindSpeedAt(Vec3d pos);
    }

    public partial interface IGameCalendar
    {
        /// <summary>Direction to the sun seen from pos at totalDays; Y above 0 while the sun is up.</summary>
        Vec3f GetSunPosition(Vec3d pos, double totalDays);
    }
}
