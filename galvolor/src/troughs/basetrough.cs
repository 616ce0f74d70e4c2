using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;


namespace galvolor.src.troughs
{
//------------------------
// base trough: place horizontal empty trough on side of block
//------------------------

internal class basetrough : Item
{
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
	{
        // Base runs first. Early returns below leave handling as the base set it; only paths that
        // reach the end force PreventDefault.
        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        // Ensure blockSel and Face are not null
        if (blockSel == null || blockSel.Face == null)
        {
            byEntity.Api.Logger.Notification("SellaZa: Block selection or face is null!");
            return;
        }
        // Get the block under the specified position
        Block blockUnder = byEntity.World.BlockAccessor.GetBlock(blockSel.Position);

        // Get the face the player is interacting with
        BlockFacing face = blockSel.Face;

        // Check if the block under has a solid side on the selected face
        if (!blockUnder.SideSolid[face.Index]) 
        {
            byEntity.Api.Logger.Notification($"SellaZa: Cannot attach to {blockUnder.Code}, the {face.Code} side is not solid.");
            return;
        }

        // Initialize placement position
        BlockPos placementPos = blockSel.Position;
        string placementCode = "galvolor:mwalltroughempty-east";

        // Face handling: sides place a wall trough, top places a floor trough
        switch (face.Code)
        {
        
            // A wall trough faces away from the clicked block so that its back rests on it. For
            // example, clicking the east side places it at x+1, facing west.
            case "east":
                placementPos = blockSel.Position.EastCopy(1);
                placementCode = "galvolor:mwalltroughempty-west";
                break;
            case "west":
                placementPos = blockSel.Position.WestCopy(1);
                placementCode = "galvolor:mwalltroughempty-east";
                break;
            case "south":
                placementPos = blockSel.Position.SouthCopy(1);
                placementCode = "galvolor:mwalltroughempty-north";
                break;
            case "north":
                placementPos = blockSel.Position.NorthCopy(1);
                placementCode = "galvolor:mwalltroughempty-south";


            break;
            // On top there is no side to rest against, so the orientation comes from the player's
            // yaw.
            case "up":
                placementPos = blockSel.Position.UpCopy(1);
                string facing = BlockFacing.HorizontalFromAngle(byEntity.Pos.Yaw).Code;
                placementCode = "galvolor:mtroughempty-" + facing;
            break;

            // The bottom face lands here, so nothing is ever hung under a block.
            default:
                byEntity.Api.Logger.Notification("SellaZa: Only side faces are valid for placement.");
                return;
        }

        // Check if placement position is free
        if (byEntity.World.BlockAccessor.GetBlock(placementPos).BlockId == 0)
        {
            // Place the selected block from empty trough position
            var block = byEntity.World.BlockAccessor.GetBlock(new AssetLocation(placementCode));
            // An unknown code yields no block, so nothing is placed and no item is used.
            if (block != null)
            {
                byEntity.World.BlockAccessor.SetBlock(block.BlockId, placementPos);

                // Play block placement sound
                var player = (byEntity as EntityPlayer)?.Player;
                if (player != null)
                {
                    var sound = new AssetLocation("sounds/block/plank");
                    // Only this player hears the sound.
                    byEntity.World.PlaySoundFor(sound, player, false, 1f, 1f);
                }

                // Take 1 item from the stack and mark it as dirty
                slot.TakeOut(1);
                slot.MarkDirty();
            }
        }
        else
        {
            byEntity.Api.Logger.Notification($"SellaZa: Cannot place {placementCode}. Position is occupied.");
        }

        // Mark the interaction as handled
        handling = EnumHandHandling.PreventDefault;
    }
}
}
