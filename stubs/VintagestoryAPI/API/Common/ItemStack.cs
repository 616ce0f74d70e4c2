// Stand-in for the Vintage Story API (not the game): stacks of a block or item, and the slots that hold them.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public partial class ItemStack
    {
        public CollectibleObject Collectible { get; private set; }
        public int StackSize;
        public ITreeAttribute Attributes = new TreeAttribute();

        public ItemStack() { }
        public ItemStack(CollectibleObject collectible, int stacksize = 1) { Collectible = collectible; StackSize = stacksize; }
        public ItemStack(Block block, int stacksize = 1) : this((CollectibleObject)block, stacksize) { }
        public ItemStack(Item item, int stacksize = 1) : this((CollectibleObject)item, stacksize) { }

        public Block Block => Collectible as Block;
        public Item Item => Collectible as Item;
        public int Id => Collectible.Id;
        public EnumItemClass Class => Collectible.ItemClass;

        public string GetName() => Collectible.GetHeldItemName(this);

        public ItemStack Clone() => new ItemStack(Collectible, StackSize) { Attributes = Attributes.Clone() };

        /// <summary>
        /// This stub ignores worldForResolve and ignoreAttributeSubTrees and compares every
        /// attribute, while the game's ItemStack.Equals leaves the named attribute subtrees out of
        /// the comparison.
        /// </summary>
        public bool Equals(IWorldAccessor worldForResolve, ItemStack sourceStack, params string[] ignoreAttributeSubTrees) =>
            sourceStack != null && sourceStack.Collectible == Collectible && ((TreeAttribute)Attributes).ValuesEqual(sourceStack.Attributes);

        public override string ToString() => StackSize + "x " + Collectible?.Code;
    }

    public partial class ItemSlot
    {
        public ItemStack Itemstack;
        public InventoryBase Inventory { get; }

        public ItemSlot(InventoryBase inventory) { Inventory = inventory; }

        public bool Empty => Itemstack == null;
        public int StackSize => Itemstack?.StackSize ?? 0;
        public virtual int MaxSlotStackSize => 999999;

        /// <summary>Takes up to quantity out of this slot; the slot empties when nothing is left.</summary>
        public virtual ItemStack TakeOut(int quantity)
        {
            if (Itemstack == null) return null;
            var taken = Itemstack.Clone();
            taken.StackSize = Math.Min(quantity, Itemstack.StackSize);
            Itemstack.StackSize -= taken.StackSize;
            if (Itemstack.StackSize <= 0) Itemstack = null;
            return taken;
        }

        public virtual void MarkDirty() => Inventory?.MarkSlotDirty(this);

        public override string ToString() => Itemstack?.ToString() ?? "(empty)";
    }

    /// <summary>A list of slots; the host's player inventories and the mods' containers build on it.</summary>
    public partial class InventoryBase
    {
        public event Action<int> SlotModified;
        protected ItemSlot[] slots = Array.Empty<ItemSlot>();

        public virtual int Count => slots.Length;
        public virtual ItemSlot this[int slotId] { get => slots[slotId]; set => slots[slotId] = value; }

        public virtual void MarkSlotDirty(ItemSlot slot) => SlotModified?.Invoke(Array.IndexOf(slots, slot));
    }
}
