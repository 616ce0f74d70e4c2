// Stand-in for the Vintage Story game content (not the game): the rift weather system's current activity pattern, as the host sets it.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public partial class RiftActivityPattern
    {
        /// <summary>The activity code, e.g. "calm", "low", "medium", "high", "veryhigh", "apocalyptic".</summary>
        public string Code { get; set; }
    }

    public partial class ModSystemRiftWeather : ModSystem
    {
        /// <summary>
        /// Stays as set here; the game's rift activity changes over time.
        /// </summary>
        private RiftActivityPattern curPattern = new RiftActivityPattern { Code = "calm" };

        /// <summary>The host sets the current pattern through this.</summary>
        internal RiftActivityPattern CurrentPattern
        {
            get => curPattern;
            set => curPattern = value;
        }
    }
}
