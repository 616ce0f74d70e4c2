// Stand-in for the Vintage Story game content (not the game): rooms, as the host declares them.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public partial class Room
    {
        /// <summary>The blocks of the room, both corners inclusive.</summary>
        public Cuboidi Location;
        /// <summary>0 for an enclosed room; openings to the outside otherwise.</summary>
        public int ExitCount;
        public int SkylightCount;
        public int NonSkylightCount;
        public bool IsSmallRoom;

        public bool Contains(BlockPos pos) => Location?.Contains(pos) == true;
    }

    /// <summary>The vanilla room system: answers the room a position stands in, from the rooms the host declared.</summary>
    public partial class RoomRegistry : ModSystem
    {
        /// <summary>The rooms the host declared; both sides of the one in-process game share the host's list.</summary>
        public List<Room> DeclaredRooms = new();

        /// <summary>The declared room holding pos, else an open-air room (one exit, not small).</summary>
        public Room GetRoomForPosition(BlockPos pos)
        {
            lock (DeclaredRooms)
            {
                return DeclaredRooms.FirstOrDefault(r => r.Contains(pos)) ?? new Room { Location = new Cuboidi(pos.X, pos.Y, pos.Z, pos.X, pos.Y, pos.Z), ExitCount = 1 };
            }
        }
    }
}
