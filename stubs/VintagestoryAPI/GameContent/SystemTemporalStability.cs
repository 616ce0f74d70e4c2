// Stand-in for the Vintage Story game content (not the game): the temporal stability system's storm data, as the host sets it.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public partial class TemporalStormRunTimeData
    {
        public bool nowStormActive;
        /// <summary>Calendar total days at which the next storm starts.</summary>
        public double nextStormTotalDays;
    }

    public partial class SystemTemporalStability : ModSystem
    {
        /// <summary>
        /// Storms never start or end by themselves here, unlike the game's.
        /// </summary>
        private TemporalStormRunTimeData data = new TemporalStormRunTimeData();

        /// <summary>In a new game the first storm comes 7 days after the calendar's start.</summary>
        public override void Start(ICoreAPI api) => data.nextStormTotalDays = api.World.Calendar.TotalDays + 7;

        /// <summary>The host sets the storm data through this.</summary>
        internal TemporalStormRunTimeData StormData => data;
    }
}
