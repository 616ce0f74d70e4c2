// The stand-in host (not the game): the one player, with hotbar and backpack slots.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace Vintagestory.Host
{
    public partial class PlayerInventory : InventoryBase, IPlayerInventoryManager
    {
        public const int HotbarSlots = 10;
        public const int BackpackSlots = 20;

        public int ActiveSlotIndex { get; set; }

        public PlayerInventory()
        {
            slots = Enumerable.Range(0, HotbarSlots + BackpackSlots).Select(_ => new ItemSlot(this)).ToArray();
        }

        public ItemSlot ActiveHotbarSlot => slots[ActiveSlotIndex];

        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            foreach (var slot in slots.Where(s => !s.Empty).Concat(slots.Where(s => s.Empty)))
            {
                if (itemstack.StackSize <= 0) break;
                if (slot.Empty)
                {
                    slot.Itemstack = itemstack.Clone();
                    slot.Itemstack.StackSize = Math.Min(itemstack.StackSize, itemstack.Collectible.MaxStackSize);
                    itemstack.StackSize -= slot.Itemstack.StackSize;
                }
                else
                {
                    int moved = slot.Itemstack.Collectible.GetMergableQuantity(slot.Itemstack, itemstack, EnumMergePriority.AutoMerge);
                    if (moved <= 0) continue;
                    slot.Itemstack.StackSize += moved;
                    itemstack.StackSize -= moved;
                }
                slot.MarkDirty();
            }
            return itemstack.StackSize <= 0;
        }

        /// <summary>How many of the collectible with that code the player holds in all slots.</summary>
        public int CountOf(string code) => slots.Where(s => s.Itemstack?.Collectible.Code.ToString() == code).Sum(s => s.StackSize);
    }

    public partial class HostPlayer : IServerPlayer, IClientPlayer
    {
        /// <summary>
        /// Every player here has the same fixed uid, whereas the game gives each player a uid of
        /// its own.
        /// </summary>
        public string PlayerUID => "player-1";
        public EntityPlayer Entity { get; }
        public PlayerInventory Inventory { get; }
        public IPlayerInventoryManager InventoryManager => Inventory;
        public BlockSelection CurrentBlockSelection { get; set; }

        /// <summary>Both sides' players share the inventory, position and controls: they are the same player.</summary>
        public HostPlayer(HostWorld world, PlayerInventory inventory, EntityPos pos, EntityControls controls)
        {
            Inventory = inventory;
            Entity = new EntityPlayer { Player = this, World = world, Api = world.Api, Pos = pos, Controls = controls };
        }
    }
}
