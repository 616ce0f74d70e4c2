// Stand-in for the Vintage Story API (not the game): the player, its inventories and its entity.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial interface IPlayer
    {
        string PlayerUID { get; }
        Entities.EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
        BlockSelection CurrentBlockSelection { get; }
    }

    public partial interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
        /// <summary>Puts the stack into the player's hotbar and backpack slots, merging first; false when some is left.</summary>
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
    }
}

namespace Vintagestory.API.Common.Entities
{
    public partial class EntityPos
    {
        public double X, Y, Z;
        public float Yaw;
        public int Dimension;

        public Vec3d XYZ => new Vec3d(X, Y, Z);
        public BlockPos AsBlockPos => new BlockPos((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z), Dimension);
        public EntityPos SetPos(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
    }

    public partial class EntityControls
    {
        public bool ShiftKey;
        public bool CtrlKey;
    }

    public partial class Entity
    {
        public IWorldAccessor World;
        public ICoreAPI Api;
        public EntityPos Pos = new EntityPos();
        /// <summary>
        /// Here this is always Pos, on both sides. In the game, SidedPos gives ServerPos on the
        /// server and Pos on the client.
        /// </summary>
        public EntityPos SidedPos => Pos;
    }

    public partial class EntityItem : Entity
    {
        public ItemStack Itemstack;
    }

    public partial class EntityAgent : Entity
    {
        public EntityControls Controls = new EntityControls();
    }

    public partial class EntityPlayer : EntityAgent
    {
        public IPlayer Player;
        public string PlayerUID => Player?.PlayerUID;
    }
}
