// Stand-in for the Vintage Story game content (not the game): the weather system's wind reading, from the wind the host sets.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public partial class WeatherDataReader
    {
        private readonly ICoreAPI api;

        public WeatherDataReader(ICoreAPI api)
        {
            this.api = api;
        }

        /// <summary>The wind strength at pos (0 calm, about 1 and more a storm).</summary>
        public double GetWindSpeed(Vec3d pos) => api.World.BlockAccessor.GetWindSpeedAt(pos).Length();
    }

    public partial class WeatherSystemBase : ModSystem
    {
        public WeatherDataReader WeatherDataSlowAccess { get; private set; }

        public override void Start(ICoreAPI api)
        {
            WeatherDataSlowAccess = new WeatherDataReader(api);
        }
    }
}
