/*
 * Stores the finished state of a grown trough (soil code, soil display name, growth days and spore
 * type) so that the knife harvest in growntrough can read it and pass it on to the next
 * sporetrough. sporetrough fills it through SetData in its delayed callback, right after the grown
 * block replaces the spored one. The fields persist under the same tree keys that sporetrough
 * uses.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace galvolor.src.troughs
{
    public class growntroughBE : BlockEntity
    {
        public string soilType;
        public string soilTypeFinal;
        public string sporeType;
        /// <summary>
        /// -1 means unset. FromTreeAttributes restores -1 when the key is missing.
        /// </summary>
        public int growthDays = -1;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        public void SetData(string soil, string soilFinal, int days, string spore)
        {
            soilType = soil;
            soilTypeFinal = soilFinal;
            growthDays = days;
            sporeType = spore;
            // Marking dirty saves the values and sends them to clients, whose info text reads
            // them.
            MarkDirty();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetString("soilType", soilType);
            tree.SetString("soilTypeFinal", soilTypeFinal);
            tree.SetInt("growthDays", growthDays);
            tree.SetString("sporeType", sporeType);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            soilType = tree.GetString("soilType");
            soilTypeFinal = tree.GetString("soilTypeFinal");
            growthDays = tree.GetInt("growthDays", -1);
            sporeType = tree.GetString("sporeType");
        }
        
        

        /// <summary>
        /// Prints a fixed ready line, then the stored soil display name and spore type. Nothing
        /// here checks growth.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, System.Text.StringBuilder dsc)
        {
            dsc.AppendLine("Ready to harvest");
            dsc.AppendLine("Soil: " + soilTypeFinal);
            dsc.AppendLine("Mushroom: " + sporeType);
        }

        

    }
}
