// The stand-in host (not the game): entity debug mode, switched on and off by the host for each side's world.
namespace Vintagestory.Host
{
    public abstract partial class HostWorld
    {
        public bool EntityDebugMode { get; set; }
    }
}
