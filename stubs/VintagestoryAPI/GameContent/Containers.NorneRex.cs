// Stand-in for the Vintage Story game content (not the game): block entities that hold an inventory.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A fixed number of plain slots.</summary>
    public partial class InventoryGeneric : InventoryBase
    {
        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(_ => new ItemSlot(this)).ToArray();
            InventoryID = invId;
            Api = api;
        }
    }

    /// <summary>A block entity whose inventory is saved with it (under "inventory") and kept in step on the client.</summary>
    public abstract partial class BlockEntityContainer : BlockEntity
    {
        public abstract InventoryBase Inventory { get; }
        public abstract string InventoryClassName { get; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            Inventory.LateInitialize(InventoryClassName + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            var invTree = new TreeAttribute();
            Inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            if (tree.GetTreeAttribute("inventory") is ITreeAttribute invTree) Inventory.FromTreeAttributes(invTree, worldAccessForResolve);
        }
    }
}
