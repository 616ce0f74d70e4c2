using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using NorneRex.BlockEntities;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace NorneRex.Blocks
{
  /// <summary>
  /// Hive block with eight frame slots, opened and closed by right-click. Selection boxes are
  /// defined for rotation 0, the "south" variant, and are rotated by the side variant.
  /// </summary>
  public class BlockReusableBeehive : Block
  {
    // Mesh data for closed and open states
    MeshData closedMesh;
    MeshData openMesh;

    // WorldInteractions for hover hints (cached to avoid recreating each frame)
    readonly WorldInteraction openCloseInteraction = new WorldInteraction()
    {
      ActionLangCode = "blockhelp-door-openclose",
      MouseButton = EnumMouseButton.Right
    };

    // Cached frame type asset locations (avoid allocating new AssetLocations each call)
    readonly AssetLocation beehiveFrameEmptyAsset = new AssetLocation("nornerex", "beehiveframe-empty");
    readonly AssetLocation beehiveFrameFilledAsset = new AssetLocation("nornerex", "beehiveframe-filled");
    readonly AssetLocation beehiveFrameFilledFeedAsset = new AssetLocation("nornerex", "beehiveframe-filled-feed");

    // Pre-computed slot selection boxes (8 slots, each 1.5px wide)
    readonly Cuboidf[] slotBoxes = new Cuboidf[8];

    // Pre-computed selection boxes at rotation Y = 0
    // Closed: the whole body including the front
    // Open: the body without the front
    readonly Cuboidf[] closedSelectionBoxes = Array.Empty<Cuboidf>();
    readonly Cuboidf[] openSelectionBoxes = Array.Empty<Cuboidf>();

    public BlockReusableBeehive()
    {
      // Pre-compute slot boxes (8 slots, each 1.5px wide)
      for (int i = 0; i < 8; i++)
      {
        // Slot i spans 2 + 1.5·i to 3.5 + 1.5·i pixels, so the eight slots exactly fill the 12 px
        // gap between the side walls at 2 and 14 px. Slot 0 is 2..3.5 and slot 7 is 12.5..14.
        // Height 6..14 px and depth 2..14 px match the gap left by the bottom, top, front and back
        // boxes.
        float x1 = 2f + i * 1.5f;
        float x2 = x1 + 1.5f;
        slotBoxes[i] = new Cuboidf(
          x1 / 16f, 6f / 16f, 2f / 16f,
          x2 / 16f, 14f / 16f, 14f / 16f);
      }

      // Closed boxes: bottom, top, back, side walls and front
      closedSelectionBoxes = new Cuboidf[]
      {
        new Cuboidf(0, 0, 0, 1, 6f / 16f, 1),
        new Cuboidf(0, 14f / 16f, 0, 1, 1f, 1f),
        new Cuboidf(0, 6f / 16f, 14f / 16f, 1f, 14f / 16f, 1f),
        new Cuboidf(0f, 6f / 16f, 0f, 2f / 16f, 14f / 16f, 14f / 16f),
        new Cuboidf(14f / 16f, 6f / 16f, 0f, 1f, 14f / 16f, 14f / 16f),
        new Cuboidf(2f / 16f, 6f / 16f, 0f, 14f / 16f, 14f / 16f, 2f / 16f),
      };

      // Open boxes: same as closed, without the front.
      openSelectionBoxes = new Cuboidf[]
      {
        new Cuboidf(0, 0, 0, 1, 6f / 16f, 1),
        new Cuboidf(0, 14f / 16f, 0, 1, 1f, 1f),
        new Cuboidf(0, 6f / 16f, 14f / 16f, 1f, 14f / 16f, 1f),
        new Cuboidf(0f, 6f / 16f, 0f, 2f / 16f, 14f / 16f, 14f / 16f),
        new Cuboidf(14f / 16f, 6f / 16f, 0f, 1f, 14f / 16f, 14f / 16f),
      };
    }

    /// <summary>
    /// Silent below 100 bees, 20% of the configured volume below 500, and full volume from 500 on.
    /// The result is always clamped to 0..1.
    /// </summary>
    public override float GetAmbientSoundStrength(IWorldAccessor world, BlockPos pos)
    {
      BlockEntityReusableBeehive be = GetBlockEntity<BlockEntityReusableBeehive>(pos);
      if (be == null) return 0f;
      if (be.BeePopulation < 100) return 0f;
      if (be.BeePopulation < 500) return Math.Clamp(Config.Instance.BeehiveAmbientVolume * 0.2f, 0f, 1f);
      return Math.Clamp(Config.Instance.BeehiveAmbientVolume, 0f, 1f);
    }

    /// <summary>
    /// Load both closed and open body mesh data once on client, with rotation applied.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);

      // The meshes are only needed for rendering, so the server skips loading the shapes.
      if (api.Side != EnumAppSide.Client) return;

      ICoreClientAPI capi = api as ICoreClientAPI;

      Shape closedShape = api.Assets.Get(new AssetLocation("nornerex", "shapes/block/beehive-closed.json")).ToObject<Shape>();
      Shape openShape = api.Assets.Get(new AssetLocation("nornerex", "shapes/block/beehive-open.json")).ToObject<Shape>();

      // Each block variant keeps its own pair of meshes with its side's rotation applied.
      // OnJsonTesselation clones them for each hive.
      capi.Tesselator.TesselateShape(this, closedShape, out closedMesh);
      capi.Tesselator.TesselateShape(this, openShape, out openMesh);

      // Apply rotation to match block facing direction
      float rotY = -GetRotationY();
      closedMesh?.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, rotY, 0);
      openMesh?.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, rotY, 0);
    }

    /// <summary>
    /// Break the block and spawn an item that preserves the beehive data.
    /// Drops world items so they persist across player inventory changes.
    /// </summary>
    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
      BlockEntityReusableBeehive be = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityReusableBeehive;
      if (be == null) { base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier); return; }

      // A hive with no bees, no honey progress and no items breaks and drops like a plain block.
      if (be.BeePopulation <= 0 && be.HoneyProgress <= 0 && !be.Inventory.Any(slot => !slot.Empty))
      {
        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        return;
      }

      // One item carries population, honey progress and the serialized inventory under
      // "beehiveData". OnBlockPlaced reads the same keys back.
      ItemStack stack = new ItemStack(this, 1);
      TreeAttribute data = new TreeAttribute();
      data.SetDouble("beePopulation", be.BeePopulation);
      data.SetDouble("honeyProgress", be.HoneyProgress);

      var invData = new TreeAttribute();
      be.Inventory.ToTreeAttributes(invData);
      data["inventory"] = invData;

      stack.Attributes["beehiveData"] = data;

      if (byPlayer == null)
        be.OnBlockRemoved();

      // Spawn item entity (world item) instead of giving to inventory.
      // This ensures the data persists across player's inventory state changes.
      world.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
      // The block is cleared directly, so the base drops are not spawned next to the item that
      // carries the data.
      world.BlockAccessor.SetBlock(0, pos);
    }

    /// <summary>
    /// Restore bee and frame data when the block is placed from a dropped item.
    /// </summary>
    public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
    {
      base.OnBlockPlaced(world, blockPos, byItemStack);

      // Placing an item without data leaves the new hive at its defaults.
      if (byItemStack?.Attributes?.HasAttribute("beehiveData") != true) return;

      BlockEntityReusableBeehive be = world.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityReusableBeehive;
      if (be == null) return;

      ITreeAttribute data = byItemStack.Attributes["beehiveData"] as ITreeAttribute;
      if (data == null) return;

      be.BeePopulation = data.GetDouble("beePopulation");
      be.HoneyProgress = data.GetDouble("honeyProgress");

      ITreeAttribute invData = data["inventory"] as ITreeAttribute;
      if (invData != null)
        be.Inventory.FromTreeAttributes(invData);

      // Sends the restored values and frames to clients.
      be.MarkDirty(true);
    }

    /// <summary>
    /// Add a description line when hovering over a dropped item with preserved data.
    /// Uses inSlot.Itemstack.Attributes to read the TreeAttribute.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

      ItemStack stack = inSlot.Itemstack;
      if (stack?.Attributes?.HasAttribute("beehiveData") != true) return;

      ITreeAttribute data = stack.Attributes["beehiveData"] as ITreeAttribute;
      if (data == null) return;

      double pop = data.GetDouble("beePopulation");
      double honey = data.GetDouble("honeyProgress");

      // Only show info if there's something meaningful
      if (pop <= 0 && honey <= 0) return;

      dsc.AppendLine();
      dsc.AppendLine("Contains:");
      if (pop > 0)
        dsc.AppendLine($"  Bee Population: {pop:F0}");
      if (honey > 0)
        dsc.AppendLine($"  Honey Progress: {honey * 100:F1}%");

      // Show inventory summary
      ITreeAttribute invData = data["inventory"] as ITreeAttribute;
      if (invData == null) return;

      int totalSlots = 0;
      int filledCount = 0;
      for (int i = 0; i < 8; i++)
      {
        if (invData.HasAttribute($"slot{i}"))
        {
          ITreeAttribute slotData = invData[$"slot{i}"] as ITreeAttribute;
          if (slotData != null && slotData.HasAttribute("itemstack"))
          {
            totalSlots++;
            string itemCode = slotData.GetString("itemstack");
            if (itemCode != null && itemCode.Contains("filled"))
              filledCount++;
          }
        }
      }

      if (totalSlots > 0)
        dsc.AppendLine($"  Frames: {totalSlots} ({filledCount} filled)");
    }

    /// <summary>
    /// Prevent merging of preserved beehives (each has unique serialized data).
    /// </summary>
    public override int GetMergableQuantity(ItemStack sinkStack, ItemStack sourceStack, EnumMergePriority priority)
    {
      if (sinkStack?.Attributes?.HasAttribute("beehiveData") == true ||
          sourceStack?.Attributes?.HasAttribute("beehiveData") == true)
        return 0;
      return base.GetMergableQuantity(sinkStack, sourceStack, priority);
    }

    /// <summary>
    /// Provide WorldInteractions based on open/closed state and click position.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
      BlockEntityReusableBeehive be = world.BlockAccessor.GetBlockEntity(selection.Position) as BlockEntityReusableBeehive;
      if (be == null) return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);

      // GetClickedSlot returns -1 while the hive is closed, so a closed hive always shows the
      // open/close branch.
      int slot = GetClickedSlot(selection.HitPosition, be);

      if (slot == -1)
      {
        // Not on a slot: open/close, plus adding bees from a populated skep.
        List<WorldInteraction> wi = new List<WorldInteraction>();
        wi.Add(openCloseInteraction);

        // Matches the below-500 check in OnBlockInteractStart, so the skep hint disappears when
        // adding bees is no longer possible. Skep codes that do not resolve are left out.
        if (be.BeePopulation < 500)
        {
          List<ItemStack> skepStacks = new List<ItemStack>();
          foreach (string code in new[] { "game:skep-reed-populated-east", "game:skep-papyrus-populated-east" })
          {
            var block = world.GetBlock(new AssetLocation(code));
            if (block != null) skepStacks.Add(new ItemStack(block, 1));
          }

          if (skepStacks.Count > 0)
          {
            wi.Add(new WorldInteraction()
            {
              ActionLangCode = "blockhelp-groundstorage-add",
              MouseButton = EnumMouseButton.Right,
              HotKeyCode = "ctrl",
              Itemstacks = skepStacks.ToArray()
            });
          }
        }

        wi.AddRange(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        return wi.ToArray();
      }

      // Slot hover - show frame-specific interaction
      var emptyFrame = new ItemStack(world.GetBlock(beehiveFrameEmptyAsset), 1);
      var frameFilled = new ItemStack(world.GetBlock(beehiveFrameFilledAsset), 1);
      var frameFilledFeed = new ItemStack(world.GetBlock(beehiveFrameFilledFeedAsset), 1);
      // These counts only decide whether the bulk removal hint is shown.
      int emptyFrameCount = be.Inventory.Count(IsEmptyFrameSlot);
      int filledCount = be.Inventory.Count(x => IsFilledFrame(x.Itemstack));

      var wis = new List<WorldInteraction>();

      if (be.Inventory[slot].Empty)
      {
        wis.Add(new WorldInteraction()
        {
          ActionLangCode = "blockhelp-groundstorage-add",
          MouseButton = EnumMouseButton.Right,
          Itemstacks = new[] { emptyFrame, frameFilled, frameFilledFeed }
        });
      }
      else if (be.Inventory[slot].Itemstack?.Block?.Code == beehiveFrameEmptyAsset || IsFilledFrame(be.Inventory[slot].Itemstack?.Block?.Code))
      {
        wis.Add(new WorldInteraction()
        {
          ActionLangCode = "blockhelp-toolrack-take",
          MouseButton = EnumMouseButton.Right
        });
      }

      // Only show remove all when there are removable items
      if (emptyFrameCount > 0 || filledCount > 0)
      {
        wis.Add(new WorldInteraction()
        {
          ActionLangCode = "blockhelp-groundstorage-removebulk",
          HotKeyCode = "ctrl",
          MouseButton = EnumMouseButton.Right
        });
      }

      wis.Add(new WorldInteraction()
      {
        ActionLangCode = "heldhelp-fill",
        MouseButton = EnumMouseButton.Right,
        HotKeyCodes = new[] { "ctrl", "shift" }
      });
      wis.AddRange(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));

      return wis.ToArray();
    }

    /// <summary>
    /// Override tesselation to switch between closed/open mesh data based on
    /// open state and render the frames when open.
    /// </summary>
    public override void OnJsonTesselation(ref MeshData sourceMesh, ref int[] lightRgbsByCorner, BlockPos pos, Block[] chunkExtBlocks, int extIndex3d)
    {
      // Until the client meshes are loaded, the default JSON mesh is left in place.
      if (api?.World == null || closedMesh == null || openMesh == null) return;

      BlockEntityReusableBeehive be = api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityReusableBeehive;
      if (be == null) return;

      // Clone the appropriate stored mesh data and use it directly
      sourceMesh = be.IsOpen ? openMesh.Clone() : closedMesh.Clone();

      if (!be.IsOpen) return; // Closed state - body is all we need

      // Open state: render frames as 3D block meshes
      float rotY = GetRotationY();
      for (int i = 0; i < 8; i++)
      {
        if (!be.Inventory[i].Empty)
        {
          var frameBlock = be.Inventory[i].Itemstack?.Block;
          if (frameBlock == null) continue;

          MeshData frameMesh;
          (api as ICoreClientAPI).Tesselator.TesselateBlock(frameBlock, out frameMesh);

          // Frame hangs from entry hole, horizontal across gap
          float midX = (2f + i * 1.5f + 0.75f) / 16f;

          // Frame Y hangs on wall inner edge (block-local Y),
          // Z extends horizontally across the gap (block-local Z)
          frameMesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, 0, (float)Math.PI / 2f);        // Z rotation 90°
          // The translation comes after the 90° Z rotation and before the block rotation. The
          // frame is placed in the hive's unrotated space, and the block rotation, applied last,
          // turns the offset with the hive. Slot i is centred at (2 + 1.5·i + 0.75)/16 on X: slot
          // 0 at 2.75/16 and slot 7 at 13.25/16, matching the slot boxes.
          frameMesh.Translate(midX - 1f + 0.03125f, 2f / 16f, 0f);  // hang 0.03125 closer

          // Apply box rotation so frames rotate with the block when placed on east/west/south
          if (rotY != 0)
            frameMesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, rotY, 0);

          sourceMesh.AddMeshData(frameMesh);
        }
      }
    }

    // ==================== Selection box rotation ====================

    /// <summary>
    /// Override selection box to accommodate frame picking when open.
    /// Open: body selection + stacked slot boxes for individual frame click detection.
    /// Closed: body selection boxes including the front.
    /// </summary>
    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
      float rotY = GetRotationY();
      BlockEntityReusableBeehive be = blockAccessor.GetBlockEntity(pos) as BlockEntityReusableBeehive;

      if (be != null && be.IsOpen)
      {
        // Open: start with the precomputed body boxes, then stack slot boxes
        // on top so each frame is individually clickable
        Cuboidf[] boxes = new Cuboidf[openSelectionBoxes.Length + slotBoxes.Length];
        for (int i = 0; i < openSelectionBoxes.Length; i++)
          boxes[i] = RotateBox(openSelectionBoxes[i], rotY);
        for (int i = 0; i < slotBoxes.Length; i++)
          boxes[openSelectionBoxes.Length + i] = RotateBox(slotBoxes[i], rotY);
        return boxes;
      }

      // Closed: rotate each precomputed box
      Cuboidf[] closed = new Cuboidf[closedSelectionBoxes.Length];
      for (int i = 0; i < closedSelectionBoxes.Length; i++)
        closed[i] = RotateBox(closedSelectionBoxes[i], rotY);
      return closed;
    }

    float GetRotationY()
    {
      return GetRotationY(Variant?["side"] ?? "north");
    }

    /// <summary>
    /// Rotation around Y for each side variant: south 0, west π/2, north π, east 3π/2. Unknown
    /// values use 0.
    /// </summary>
    static float GetRotationY(string facing)
    {
      switch (facing)
      {
        case "north": return (float)Math.PI;
        case "east":  return (float)Math.PI + (float)Math.PI / 2f;
        case "south": return 0;
        case "west":  return (float)Math.PI / 2f;
        default:      return 0;
      }
    }

    /// <summary>
    /// Rotate a Cuboidf around the Y axis by the given angle (in radians, counter-clockwise when viewed from above).
    /// Rotates around center (0.5, 0.5).
    /// </summary>
    static Cuboidf RotateBox(Cuboidf box, float rotateY)
    {
      // A clone is returned even at zero, so a caller never gets the shared precomputed box.
      if (rotateY == 0) return box.Clone();

      // Rotates both corners around the block centre and re-sorts them with min and max, so X1 ≤
      // X2 and Z1 ≤ Z2 still hold. Y is unchanged. Example: slot 0 (x 2/16..3.5/16, z 2/16..14/16)
      // rotated by π becomes x 12.5/16..14/16, z 2/16..14/16.
      float cx = 0.5f, cz = 0.5f;

      float x1 = box.X1 - cx, z1 = box.Z1 - cz;
      float x2 = box.X2 - cx, z2 = box.Z2 - cz;

      float cos = GameMath.Cos(rotateY);
      float sin = GameMath.Sin(rotateY);

      float nx1 = x1 * cos - z1 * sin + cx;
      float nz1 = x1 * sin + z1 * cos + cz;
      float nx2 = x2 * cos - z2 * sin + cx;
      float nz2 = x2 * sin + z2 * cos + cz;

      return new Cuboidf(
        Math.Min(nx1, nx2), box.Y1, Math.Min(nz1, nz2),
        Math.Max(nx1, nx2), box.Y2, Math.Max(nz1, nz2)
      );
    }

    // ==================== Block interaction ====================

    /// <summary>
    /// Handle right-click interactions on the beehive (called on both client and server).
    /// Shift+right-click when open: put held frame into clicked slot.
    /// Normal right-click when open: take out frame from clicked slot.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
      // Checks run in this order. Ctrl with a populated skep adds bees, even while closed. A
      // closed hive opens. Ctrl+shift fills all slots. Ctrl takes frames out. Shift puts a frame
      // into the pointed slot. A plain click puts or takes on a slot, and a click outside the
      // slots closes the hive.
      var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityReusableBeehive;
      if (be == null) return base.OnBlockInteractStart(world, byPlayer, blockSel);

      bool isShift = byPlayer.Entity.Controls.ShiftKey;
      bool isCtrl = byPlayer.Entity.Controls.CtrlKey;
      var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

      int slot = GetClickedSlot(blockSel.HitPosition, be);

      // With a skep that is not populated, or a hive at 500 or more bees, the click falls through
      // to the handling below.
      if (slot == -1 && isCtrl && !activeSlot.Empty && activeSlot.Itemstack?.Block?.Code?.Path?.Contains("skep") == true)
      {
        if (activeSlot.Itemstack?.Block?.Code?.Path?.Contains("populated") == true && be.BeePopulation < 500)
        {
          be.BeePopulation += Config.Instance.InitialBeePopulation;
          be.MarkDirty(true);
          activeSlot.TakeOut(1);
          activeSlot.MarkDirty();
          return true;
        }
      }

      if (!be.IsOpen)
      {
        be.IsOpen = true;
        be.MarkDirty(true);
        world.BlockAccessor.MarkBlockDirty(blockSel.Position);
        world.PlaySoundAt(new AssetLocation("game", "sounds/block/door"), blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z, byPlayer, true, 32f);
        return true;
      }

      if (isCtrl && isShift)
      {
        return PutInAllSlots(world, byPlayer, be);
      }

      if (isCtrl)
      {
        return TakeOutAllSlots(world, byPlayer, be);
      }

      if (isShift && slot >= 0)
      {
        return PutInSlot(world, byPlayer, be, slot);
      }

      // Clicking an empty slot without holding a frame falls through to the base handling.
      if(slot >= 0) {
        if (be.Inventory[slot].Empty && !activeSlot.Empty && activeSlot.Itemstack != null && IsFrame(activeSlot.Itemstack))
        {
          // Slot is empty and player is holding a frame - put it in
          return PutInSlot(world, byPlayer, be, slot);
        }
        else if (!be.Inventory[slot].Empty)
        {
          // Slot has a frame - take it out
          return TakeOutSlot(world, byPlayer, be, slot);
        }
      }
      else
      {
        be.IsOpen = false;
        be.MarkDirty(true);
        world.BlockAccessor.MarkBlockDirty(blockSel.Position);
        world.PlaySoundAt(new AssetLocation("game", "sounds/block/door"), blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z, byPlayer, true, 32f);
        return true;
      }

      return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }



    /// <summary>
    /// Find which slot (0-7) the player clicked on the frame area.
    /// Returns -1 if the hive is closed or the hit didn't land on a slot.
    /// </summary>
    int GetClickedSlot(Vec3d hitPosition, BlockEntityReusableBeehive be)
    {
      if (!be.IsOpen) return -1;

      // HitPosition is block-local. Slots are checked in index order, so on the shared edge of two
      // slot boxes the lower index wins.
      float rotY = GetRotationY();

      // Check each slot using the pre-computed, rotated boxes
      for (int i = 0; i < 8; i++)
      {
        if (RotateBox(slotBoxes[i], rotY).Contains(hitPosition.X, hitPosition.Y, hitPosition.Z))
          return i;
      }

      return -1;
    }

    // ==================== Block selection highlight override ====================
    /// <summary>
    /// Keep selection highlight enabled so it can
    /// track which slot the player is pointing at.
    /// </summary>
    public override bool DoParticalSelection(IWorldAccessor world, BlockPos pos)
    {
      // Lets the engine pick among the individual selection boxes, so the hit position lands in a
      // single slot's box.
      return true;
    }

    /// <summary>
    /// Color the selection outline based on what the player is targeting.
    /// Default color unless a filled frame is targeted: reddish for feed frames, orange for filled ones.
    /// </summary>
    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
      Vec4f def = base.GetSelectionColor(capi, pos);

      // Check if the player is currently aiming at this block
      BlockSelection bs = capi.World.Player.CurrentBlockSelection;
      if (bs == null || !bs.Position.Equals(pos))
        return def;

      BlockEntityReusableBeehive be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityReusableBeehive;
      if (be == null || !be.IsOpen)
        return def;

      int slot = GetClickedSlot(bs.HitPosition, be);

      if (slot < 0 || slot >= 8) 
        return def;

      if (be.Inventory[slot].Empty || !IsFilledFrame(be.Inventory[slot].Itemstack))
        return def;

      // Feed frames are checked first because IsFilledFrame also accepts them.
      if (IsFilledFeedFrame(be.Inventory[slot].Itemstack))
        return new Vec4f(0.8f, 0.2f, 0f, def.A);

      return new Vec4f(0.6f, 0.3f, 0f, def.A);
    }

    /// <summary>
    /// Check whether an item stack contains a beehive frame (any kind).
    /// </summary>
    static bool IsFrame(ItemStack stack)
    {
      if (stack == null) return false;
      // A substring match, so empty, filled and feed frames all count.
      return stack.Block?.Code?.Path?.Contains("beehiveframe") == true;
    }

    /// <summary>
    /// Check whether an item stack is a populated frame (filled or filled-feed).
    /// </summary>
    static bool IsFilledFrame(ItemStack stack)
    {
      string path = stack?.Block?.Code?.Path;
      return path == "beehiveframe-filled" || path == "beehiveframe-filled-feed";
    }

    /// <summary>
    /// Check whether an item stack contains a filled (feed) frame.
    /// </summary>
    static bool IsFilledFeedFrame(ItemStack stack)
    {
      return stack?.Block?.Code?.Path == "beehiveframe-filled-feed";
    }

    static bool IsFilledFrame(AssetLocation code)
    {
      string path = code?.Path;
      return path == "beehiveframe-filled" || path == "beehiveframe-filled-feed";
    }

    /// <summary>
    /// Check whether a slot holds an empty frame.
    /// </summary>
    bool IsEmptyFrameSlot(ItemSlot slot)
    {
      if (slot == null) return false;
      return slot.Itemstack?.Block?.Code.Equals(beehiveFrameEmptyAsset) == true;
    }

    /// <summary>
    /// Put the player's held frame into the specified slot.
    /// </summary>
    static bool PutInSlot(IWorldAccessor world, IPlayer byPlayer, BlockEntityReusableBeehive be, int slot)
    {
      // Moves exactly one item, and only into an empty slot. false means nothing changed.
      var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
      if (activeSlot.Empty || !IsFrame(activeSlot.Itemstack)) return false;
      if (!be.Inventory[slot].Empty) return false; // slot not empty

      int moved = activeSlot.TryPutInto(world, be.Inventory[slot], 1);
      if (moved <= 0) return false;

      be.MarkDirty(true);
      world.PlaySoundAt(new AssetLocation("game", "sounds/player/build"),
        be.Pos.X, be.Pos.Y, be.Pos.Z, byPlayer, true, 32f);
      return true;
    }

    /// <summary>
    /// Take the frame out of the specified slot into the player's active hotbar slot.
    /// </summary>
    static bool TakeOutSlot(IWorldAccessor world, IPlayer byPlayer, BlockEntityReusableBeehive be, int slot)
    {
      // The frame goes only into the active hotbar slot. If that slot cannot take it, the frame
      // stays and false is returned.
      if (be.Inventory[slot].Empty) return false;

      var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
      int moved = be.Inventory[slot].TryPutInto(world, activeSlot, 1);
      if (moved <= 0) return false;

      be.MarkDirty(true);
      world.PlaySoundAt(new AssetLocation("game", "sounds/player/build"),
        be.Pos.X, be.Pos.Y, be.Pos.Z, byPlayer, true, 32f);
      return true;
    }

    /// <summary>
    /// Put empty frames from the player's inventory into empty frame slots.
    /// Scans open inventories (hotbar + backpack) for empty frame items,
    /// filling each empty slot with one frame from any available inventory stack.
    /// </summary>
    static bool PutInAllSlots(IWorldAccessor world, IPlayer byPlayer, BlockEntityReusableBeehive be)
    {
      bool anyPut = false;

      for (int i = 0; i < 8; i++)
      {
        if (!be.Inventory[i].Empty) continue;

        // The search restarts for every empty hive slot, so one stack of empty frames can supply
        // several slots.
        var source = byPlayer.InventoryManager.OpenedInventories
          .SelectMany(inv => inv)
          .Where(x => x != null && !x.Empty && IsFrame(x.Itemstack) && x.Itemstack?.Block?.Code?.Path?.Contains("empty") == true)
          .FirstOrDefault();

        if (source != null)
        {
          source.TryPutInto(world, be.Inventory[i], 1);
          anyPut = true;
        }
      }

      if (anyPut)
      {
        be.MarkDirty(true);
        world.PlaySoundAt(new AssetLocation("game", "sounds/player/build"),
          be.Pos.X, be.Pos.Y, be.Pos.Z, byPlayer, true, 32f);
      }

      return anyPut;
    }

    /// <summary>
    /// Remove ALL items from internal frame slots and place them into the player's inventory or world.
    /// Only removes frames of the same type already in a slot.
    /// Drops any remaining items in the world at the beehive position.
    /// </summary>
    static bool TakeOutAllSlots(IWorldAccessor world, IPlayer byPlayer, BlockEntityReusableBeehive be)
    {
      // Removal priority: if any plain filled frame is present, only plain filled frames come out.
      // Otherwise, if any feed frame is present, only feed frames come out. Otherwise every stack
      // comes out, including empty frames. Frames the player cannot take drop at the hive centre.
      bool anyRemoved = false;

      // Determine which type of frame is already in the beehive (if any)
      bool hasFilled = false;
      bool hasFilledFeed = false;
      for (int i = 0; i < 8; i++)
      {
        if (!be.Inventory[i].Empty)
        {
          var stack = be.Inventory[i].Itemstack;
          if (stack?.Block?.Code?.Path == "beehiveframe-filled")
          {
            hasFilled = true;
            // A plain filled frame decides the priority on its own, so the scan can stop here.
            break;
          }
          if (stack?.Block?.Code?.Path == "beehiveframe-filled-feed")
            hasFilledFeed = true;
        }
      }

      for (int i = 0; i < 8; i++)
      {
        if (be.Inventory[i].Empty) continue;

        bool isFilled = be.Inventory[i].Itemstack?.Block?.Code?.Path == "beehiveframe-filled";
        bool isFilledFeed = IsFilledFeedFrame(be.Inventory[i].Itemstack);

        // Only remove if it matches the type already in a slot
        if (hasFilled && !isFilled) continue;
        if (!hasFilled && hasFilledFeed && !isFilledFeed) continue;

        if (!byPlayer.InventoryManager.TryGiveItemstack(be.Inventory[i].Itemstack))
        {
          world.SpawnItemEntity(be.Inventory[i].Itemstack, be.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }
        be.Inventory[i].Itemstack = null;
        anyRemoved = true;
      }

      if (anyRemoved)
      {
        be.MarkDirty(true);
        world.PlaySoundAt(new AssetLocation("game", "sounds/player/build"),
          be.Pos.X, be.Pos.Y, be.Pos.Z, byPlayer, true, 32f);
      }

      return anyRemoved;
    }
  }
}
