// Stand-in for the Vintage Story API (not the game): the client members the HUD clock calls (GUI, input, client events, bitmaps).
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public partial interface ICoreClientAPI
    {
        GuiAPI Gui { get; }
        IInputAPI Input { get; }
    }

    public delegate bool IsPlayerReadyDelegate(ref EnumHandling handling);

    public partial interface IClientEventAPI
    {
        /// <summary>The player is in the world and ready to play.</summary>
        event IsPlayerReadyDelegate IsPlayerReady;
        /// <summary>The player is leaving the world (the game still runs).</summary>
        event Action LeaveWorld;
        /// <summary>The player has left the world.</summary>
        event Action LeftWorld;
    }

    public static class AssetBitmapExtensions
    {
        /// <summary>The asset's PNG as a bitmap, its size read from the PNG header.</summary>
        public static BitmapRef ToBitmap(this IAsset asset, ICoreClientAPI capi)
        {
            byte[] png = asset.Data;
            if (png == null || png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
            {
                throw new FormatException("Not a PNG image: " + asset.Location);
            }
            int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            return new BitmapRef(asset.Location.ToString(), width, height);
        }
    }
}
