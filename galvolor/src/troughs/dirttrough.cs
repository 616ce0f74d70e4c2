/*
 * Holds soil state for a trough: the soil code, the number of in-game days growth takes on that
 * soil, and a display name. SetSoil derives the last two from the soil code through two lookup
 * tables, then marks the entity dirty so the values are saved and synced to clients.
 * ToTreeAttributes and FromTreeAttributes persist all three fields under matching keys.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using System.Collections.Generic;


namespace galvolor.src.troughs
{
    public class dirttrough : BlockEntity
    {
        public string soilType; // e.g., "soil-low-none"
        
        /// <summary>
        /// -1 means no soil has been set yet. FromTreeAttributes also falls back to -1 when the key
        /// is absent.
        /// </summary>
        public int growthDays = -1;
        public string soilTypeFinal;

        /// <summary>
        /// sporetrough keeps an identical copy of this table for its own SetSoil.
        /// </summary>
        public static readonly Dictionary<string, int> SoilGrowthDays = new()
        {
                { "soil-low-none", 10 },
                { "soil-medium-none", 7 },
                { "soil-compost-none", 5 },
                { "soil-high-none", 3 }
        };

        private static readonly Dictionary<string, string> SoilDisplayNames = new()
        {
                { "soil-low-none", "Low Fertility Soil" },
                { "soil-medium-none", "Medium Fertility Soil" },
                { "soil-compost-none", "High Fertility Soil" },
                { "soil-high-none", "Terra Fertility Soil" }
        };

        public void SetSoil(string soil)
        {
            soilType = soil;

            // For example, "soil-compost-none" gives 5 days, and any code not in the table gives
            // 7.
            if (SoilGrowthDays.TryGetValue(soil, out int days))
            {
                growthDays = days;
            }
            else
            {
                growthDays = 7; // fallback default
            }
            // An unknown code leaves soilTypeFinal at its previous value, which is null on a fresh
            // entity, so the info line shows nothing after "Soil: ".
            if (SoilDisplayNames.TryGetValue(soil, out string soilName))
            {
                soilTypeFinal = soilName;
            }

            // Marking dirty saves the entity and resends it to clients, so the info text shows the
            // new soil.
            MarkDirty();
        }

        

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetString("soilType", soilType);
            tree.SetInt("growthDays", growthDays);
            tree.SetString("soilTypeFinal", soilTypeFinal);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine("Soil: " + soilTypeFinal);
        }
        
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            soilType = tree.GetString("soilType");
            growthDays = tree.GetInt("growthDays", -1);
            soilTypeFinal = tree.GetString("soilTypeFinal");
        }
        
        

    }
}
