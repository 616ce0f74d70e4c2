// Stand-in for the Vintage Story API (not the game): which side of the game runs the code.
namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server = 1, Client = 2, Universal = 3 }

    public static class EnumAppSideExtensions
    {
        public static bool IsServer(this EnumAppSide side) => side == EnumAppSide.Server;
    }
}
