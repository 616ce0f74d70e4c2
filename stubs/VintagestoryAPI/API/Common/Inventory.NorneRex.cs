// Stand-in for the Vintage Story API (not the game): inventories as lists of slots that the player and
// block entities open, move stacks between and save into attribute trees ("slot<i>": code, size, attributes).
using System.Collections;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public partial interface IInventory : IEnumerable<ItemSlot>
    {
        int Count { get; }
        ItemSlot this[int slotId] { get; set; }
    }

    public partial interface IPlayerInventoryManager
    {
        /// <summary>The inventories the player has open: hotbar and backpack at least.</summary>
        IEnumerable<IInventory> OpenedInventories { get; }
    }

    public partial class InventoryBase : IInventory
    {
        public ICoreAPI Api { get; protected set; }
        public string InventoryID { get; protected set; }

        public IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public virtual void LateInitialize(string inventoryID, ICoreAPI api)
        {
            InventoryID = inventoryID;
            Api = api;
        }

        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("qslots", slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                var stack = slots[i].Itemstack;
                if (stack == null) { tree.RemoveAttribute("slot" + i); continue; }
                var slotTree = new TreeAttribute();
                slotTree.SetString("itemstack", stack.Collectible.Code.ToString());
                slotTree.SetInt("stacksize", stack.StackSize);
                slotTree["attributes"] = stack.Attributes.Clone();
                tree["slot" + i] = slotTree;
            }
        }

        /// <summary>Reads the slots back, resolving each code in the world of the inventory's api.</summary>
        public virtual void FromTreeAttributes(ITreeAttribute tree) => FromTreeAttributes(tree, Api?.World);

        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                var slotTree = tree.GetTreeAttribute("slot" + i);
                string code = slotTree?.GetString("itemstack");
                CollectibleObject collectible = code == null || world == null ? null
                    : (CollectibleObject)world.GetBlock(new AssetLocation(code)) ?? world.GetItem(new AssetLocation(code));
                slots[i].Itemstack = collectible == null ? null : new ItemStack(collectible, slotTree.GetInt("stacksize", 1))
                {
                    Attributes = slotTree.GetTreeAttribute("attributes")?.Clone() ?? new TreeAttribute()
                };
            }
        }
    }

    public partial class ItemSlot
    {
        /// <summary>Moves up to quantity into the sink slot (into an empty one, or merging with its stack); returns how many moved.</summary>
        public virtual int TryPutInto(IWorldAccessor world, ItemSlot sinkSlot, int quantity = 1)
        {
            if (Itemstack == null || sinkSlot == null || sinkSlot == this) return 0;
            int moved;
            if (sinkSlot.Empty)
            {
                moved = Math.Min(Math.Min(quantity, Itemstack.StackSize), Math.Min(sinkSlot.MaxSlotStackSize, Itemstack.Collectible.MaxStackSize));
                sinkSlot.Itemstack = TakeOut(moved);
            }
            else
            {
                moved = Math.Min(quantity, sinkSlot.Itemstack.Collectible.GetMergableQuantity(sinkSlot.Itemstack, Itemstack, EnumMergePriority.DirectMerge));
                if (moved <= 0) return 0;
                sinkSlot.Itemstack.StackSize += moved;
                TakeOut(moved);
            }
            MarkDirty();
            sinkSlot.MarkDirty();
            return moved;
        }
    }
}

namespace Vintagestory.Host
{
    public partial class PlayerInventory
    {
        public IEnumerable<IInventory> OpenedInventories => new IInventory[] { this };
    }
}
