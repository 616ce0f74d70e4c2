// Stand-in for the Vintage Story game content (not the game): the temporal stability system's storm data, as the host sets it.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public partial class TemporalStormRunTimeData
    {
        public bool nowStormActive;
        /// <summary>Calendar total days at which the next storm starts: in a new game, 7 days after the host calendar's start (day 36).</summary>
        public double nextStormTotalDays = 36 + 7;
    }

    public partial class SystemTemporalStability : ModSystem
    {
        private TemporalStormRunTimeData data = new TemporalStormRunTimeData();

        /// <summary>The host sets the storm data through this.</summary>
        internal TemporalStormRunTimeData StormData => data;
    }
}
