using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace hudclock.src.TimeDialog
{
    /// <summary>
    /// Tells whether the player stands in a room of the vanilla room registry (a space closed on every side)
    /// and holds the icon the clock shows for it.
    /// </summary>
    public class RoomIndicatorClient
    {
        private const string IMAGE_HUD_ROOM_ICON = "hudclock:textures/hud/room-large.png";

        private readonly ICoreClientAPI clientApi;
        private RoomRegistry roomRegistry;
        private BitmapRef roomIcon;

        public RoomIndicatorClient(ICoreClientAPI clientApi)
        {
            this.clientApi = clientApi;
            roomRegistry = clientApi.ModLoader.GetModSystem<RoomRegistry>();
        }

        /// <summary>
        /// Returns false when there is no player entity or no registry, and after OnLeaveWorld,
        /// which clears the registry. A room with any exit does not count.
        /// </summary>
        public bool IsPlayerInRoom()
        {
            BlockPos pos = clientApi.World.Player?.Entity?.Pos.AsBlockPos;
            if (pos == null || roomRegistry == null)
            {
                return false;
            }
            Room room = roomRegistry.GetRoomForPosition(pos);
            return room != null && room.ExitCount == 0;
        }

        public BitmapRef GetRoomIcon()
        {
            // Loaded on first request and cached. OnLeaveWorld disposes it and clears the field,
            // so the next call loads it again.
            if (roomIcon == null)
            {
                roomIcon = clientApi.Assets.Get(new AssetLocation(IMAGE_HUD_ROOM_ICON)).ToBitmap(clientApi);
            }
            return roomIcon;
        }

        internal void OnLeaveWorld()
        {
            roomIcon?.Dispose();
            roomIcon = null;
            // The registry is not fetched again, so IsPlayerInRoom returns false from here on.
            roomRegistry = null;
        }
    }
}
