/*
 * Runs mushroom growth in a spored trough. Once a spore type is set, a server tick every second
 * checks whether the trough is inside a small room and, if so, compares the calendar day with the
 * stored finish day. When growth is due, the block is swapped for the grown variant for the same
 * spore and side, and the soil, growth days and spore are handed to the new growntroughBE after a
 * short delay. The start and finish days are set either by AssignSpore or by growntrough after a
 * harvest. All state persists through tree attributes, and the cellar flag and elapsed days feed
 * the info text.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using System;
using System.Collections.Generic;

namespace galvolor.src.troughs
{
    public class sporetrough : BlockEntity
    {
        private ICoreAPI Api;
        private ICoreServerAPI sapi;
        public string sporeType;
        public double growthFinalDay;
        public double growthStartDay;
        public double growthElapsedTime;
        public double growthTotal;
        /// <summary>
        /// Shown as the cellar line in block info. CheckGrowth sets it to "True" or "False", and it
        /// stays "Unknown" until the first check that runs with a spore set.
        /// </summary>
        private string ReqCellar = "Unknown";
        public string soilTypeFinal;
        public string soilType; // e.g., "soil-low-none"
        /// <summary>
        /// -1 until SetSoil or a restore sets it. AssignSpore derives growthFinalDay from it, so
        /// changing the soil afterwards does not move a finish day already fixed.
        /// </summary>
        public int growthDays = -1;
        
        
        // Room tracking
        private long growthListenerId;
        private RoomRegistry roomRegistry;
        private Room room;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            Api = api;
            sapi = api as ICoreServerAPI;

            // Growth is only ticked on the server; clients receive the state through the synced
            // tree attributes.
            if (Api.Side.IsServer())
            {
                // CheckGrowth treats the trough as outside any cellar when this lookup yields
                // null.
                roomRegistry = sapi.ModLoader.GetModSystem<RoomRegistry>();
                
                // CheckGrowth runs every 1000 ms. The id is kept so the listener can be removed
                // once the trough has grown.
                growthListenerId = RegisterGameTickListener(CheckGrowth, 1000);
            }
        }
        
        public static readonly Dictionary<string, int> SoilGrowthDays = new()
        {
                { "soil-low-none", 10 },
                { "soil-medium-none", 7 },
                { "soil-compost-none", 5 },
                { "soil-high-none", 3 }
        };
        
        
        public sporetrough() { }
        public sporetrough(ICoreServerAPI sapi)
        {
                this.sapi = sapi;
        }

        public void SetSoil(string soil)
        {
                soilType = soil;
                // An unknown soil code leaves growthDays unchanged, but the entity is still marked
                // dirty.
                if (SoilGrowthDays.TryGetValue(soil, out int days))
                {
                        growthDays = days;
                        Api.Logger.Notification($"SellaZa: {days} set");
                }

                MarkDirty();
        }

        public void AssignSpore(string type)
        {
            // A trough that already has a spore keeps its type and timing, so a later
            // OnBlockPlaced cannot restart growth.
            if (sporeType != null) return; // don't reassign
            sporeType = type;
            growthStartDay = Api.World.Calendar.TotalDays;
            // For example, a spore assigned on day 12.25 with 7 growth days finishes on day 19.25.
            growthFinalDay = growthStartDay + growthDays;
            MarkDirty();
            Api.Logger.Notification("SellaZa: Assigned '" + sporeType + "', grows in 5 days");
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
                dsc.AppendLine("Spores: " + sporeType);
                // Elapsed days are truncated and capped at growthDays, e.g. 4.8 of 7 shows "4/7".
                // growthElapsedTime only advances while the trough is in a cellar.
                int stage = (int)Math.Min(growthElapsedTime, growthDays);
                dsc.AppendLine($"Growth Stage: {stage}/{growthDays} days");
                dsc.AppendLine("In Cellar: " + ReqCellar);
        }

        public void SetGrowthDays(int days)
        {
            growthDays = days;
            // The finish day is rebased on the existing start day, not on the current day.
            growthFinalDay = growthStartDay + days;
            MarkDirty(); // make sure it's saved
        }
        
        //--------------------
        // cellar checker & growth
        //--------------------
        private void CheckGrowth(float dt)
        {
            // With no spore there is nothing to grow; the tick keeps firing but returns here.
            if(sporeType == null) return;
            
            //check if it's in a room//
            bool inCellar = IsBlockInRoom(Pos);

            // Outside a cellar neither elapsed time nor readiness is checked. The finish day stays
            // fixed, though, so a trough that returns to a cellar after its finish day grows on
            // the next tick.
            if (!inCellar)
            {
                ReqCellar = "False";
                MarkDirty(); // Update client info
                return;
            }
            
            
            if (inCellar)
            {
                double totalDays = Api.World.Calendar.TotalDays;
                // Measured in fractional in-game days since the start day.
                growthElapsedTime = totalDays - growthStartDay;
                
                ReqCellar = "True";

                //check if grown
                if (totalDays >= growthFinalDay)
                {
                    // Grown: replace with grown version
                    UnregisterGameTickListener(growthListenerId);

                    // Copied into locals because SetBlock discards this entity, and the callback
                    // runs after that.
                    string savedSoil = soilType;
                    string savedSoilFinal = soilTypeFinal;
                    int savedDays = growthDays;
                    string savedSpore = sporeType;

                    // The side comes from the block's "side" variant and defaults to north, e.g. a
                    // wall trough with spore t facing west becomes galvolor:mwalltrought-west.
                    string side = Block.Variant?["side"] ?? "north";
                    bool isWallTrough = Block.Code.Path.StartsWith("mwalltrough");
                    string baseName = isWallTrough ? "mwalltrough" : "mtrough";
                    string grownCode = $"galvolor:{baseName}{sporeType}-{side}";
                    
                    var grownBlock = Api.World.GetBlock(new AssetLocation(grownCode));
                    // If no grown block exists for this spore, the tick listener has already been
                    // removed, so the trough stops checking until Initialize runs again on reload.
                    if (grownBlock == null) return;


                    Api.World.BlockAccessor.SetBlock(grownBlock.BlockId, Pos);
                    
                    // The 30 ms delay lets the block entity of the new block exist before SetData
                    // fills it. Nothing is copied if that entity is not a growntroughBE.
                    Api.World.RegisterCallback(_ =>
                    {
                        var be = Api.World.BlockAccessor.GetBlockEntity(Pos) as growntroughBE;
                        if (be != null)
                        {
                            be.SetData(savedSoil, savedSoilFinal, savedDays, savedSpore);
                        }
                    }, 30);

                }
                else
                {
                    // Not yet grown: marking dirty resends the elapsed time and cellar flag to
                    // clients each second.
                    MarkDirty(); // Update client info
                }
            }
        }

        //--------------------
        // to and from tree
        //--------------------
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetString("sporeType", sporeType);
            tree.SetDouble("growthFinalDay", growthFinalDay);
            tree.SetDouble("growthStartDay", growthStartDay);
            tree.SetDouble("growthElapsedTime", growthElapsedTime);
            tree.SetDouble("growthTotal", growthTotal);
            tree.SetString("ReqCellar", ReqCellar);
            tree.SetInt("growthDays", growthDays);
            tree.SetString("soilTypeFinal", soilTypeFinal);
            tree.SetString("soilType", soilType);
        }
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            sporeType = tree.GetString("sporeType");
            growthFinalDay = tree.GetDouble("growthFinalDay");
            growthStartDay = tree.GetDouble("growthStartDay");
            growthElapsedTime = tree.GetDouble("growthElapsedTime");
            growthTotal = tree.GetDouble("growthTotal");
            ReqCellar = tree.GetString("ReqCellar");
            // A missing key reads as 0 here, unlike the -1 fallback in the other trough entities.
            growthDays = tree.GetInt("growthDays");
            soilTypeFinal = tree.GetString("soilTypeFinal");
            soilType = tree.GetString("soilType");
        }
        
        //--------------------
        // room checking
        //--------------------
        
        private bool IsBlockInRoom(BlockPos pos)
        {
            // Without a room registry, the position counts as outside any room.
            if (roomRegistry == null) return false;
            
            Room room = roomRegistry.GetRoomForPosition(pos);
            
            if (room == null) return false;
            
            // Only a room the registry marks as small counts as a cellar. Any other room returns
            // false.
            return room.IsSmallRoom;
        }
    }
}
