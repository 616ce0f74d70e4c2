// Stand-in for the Vintage Story game content (not the game): the vanilla plant, soil, farmland and skep
// classes that the beehive mods recognise, registered under the class names the game domain's JSON uses.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Plants and crops are walked (and flown) through: no collision boxes.</summary>
    public partial class BlockPlant : Block
    {
        public BlockPlant() { CollisionBoxes = Array.Empty<Cuboidf>(); }

        /// <summary>How far (in 1/32 blocks) the plant is drawn off the block centre at random; 0 draws it centred.</summary>
        public int RandomDrawOffset;
        /// <summary>Drawn height in 1/32 blocks.</summary>
        public int drawnHeight = 32;
    }

    public partial class BlockTallGrass : BlockPlant { }
    public partial class BlockFern : BlockPlant { }
    public partial class BlockReeds : BlockPlant { }
    public partial class BlockWaterPlant : BlockPlant { }
    public partial class BlockWaterLily : BlockPlant { }
    public partial class BlockCrop : Block
    {
        public BlockCrop() { CollisionBoxes = Array.Empty<Cuboidf>(); }
    }
    public partial class BlockSoil : Block { }
    public partial class BlockFruitTreePart : Block { }
    public partial class BlockSkep : Block { }

    public partial class BlockBerryBush : BlockPlant { }

    public partial class BlockEntityBerryBush : BlockEntity
    {
        public bool IsFlowering;
    }

    public enum EnumFoliageState { Plain, Flowering }

    public partial class BlockEntityFruitTreeFoliage : BlockEntity
    {
        public EnumFoliageState FoliageState;
    }

    public enum EnumSoilNutrient { N, P, K }

    public partial class BlockFarmland : Block { }

    /// <summary>
    /// Farmland: holds N, P and K (its block's "fertility" attribute, 0-100) and grows the crop above it.
    /// Every game hour its growth rate for the crop's nutrient credits growth; each HoursPerStage of growth
    /// moves the crop to its next stage (the code's last part, while the world has that block).
    /// </summary>
    public partial class BlockEntityFarmland : BlockEntity
    {
        public const double HoursPerStage = 24;

        public float[] Nutrients = new float[3];
        /// <summary>Growth hours credited to the crop above since its last stage.</summary>
        public double GrowthProgress;
        private double lastUpdateHours;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            float fertility = Block?.Attributes?["fertility"].AsFloat(50) ?? 50;
            if (Nutrients.All(n => n == 0)) Nutrients = new[] { fertility, fertility, fertility };
            lastUpdateHours = api.World.Calendar.TotalHours;
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(OnTick, 3000);
        }

        /// <summary>1 with the nutrient at 50 or more, down to 0.5 when it is used up.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetGrowthRate(EnumSoilNutrient nutrient) => 0.5f + 0.5f * Math.Min(1f, Nutrients[(int)nutrient] / 50f);

        private void OnTick(float dt)
        {
            double hours = Api.World.Calendar.TotalHours - lastUpdateHours;
            lastUpdateHours = Api.World.Calendar.TotalHours;
            var cropPos = Pos.UpCopy();
            if (Api.World.BlockAccessor.GetBlock(cropPos) is not BlockCrop crop) { GrowthProgress = 0; return; }
            GrowthProgress += hours * GetGrowthRate(EnumSoilNutrient.N);
            if (GrowthProgress < HoursPerStage || !int.TryParse(crop.Variant["stage"], out int stage)) return;
            var next = Api.World.GetBlock(new AssetLocation(crop.Code.Domain, crop.Code.Path.Substring(0, crop.Code.Path.LastIndexOf('-') + 1) + (stage + 1)));
            if (next == null) return;
            GrowthProgress -= HoursPerStage;
            Api.World.BlockAccessor.SetBlock(next.BlockId, cropPos);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetDouble("growthProgress", GrowthProgress);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            GrowthProgress = tree.GetDouble("growthProgress");
        }
    }

    /// <summary>Registers the vanilla classes above, as the game does for its own content.</summary>
    public partial class PlantClassesModSystem : ModSystem
    {
        public override double ExecuteOrder() => 0;

        public override void Start(ICoreAPI api)
        {
            foreach (var type in new[] { typeof(BlockPlant), typeof(BlockTallGrass), typeof(BlockCrop), typeof(BlockSoil), typeof(BlockFarmland), typeof(BlockSkep) })
            {
                api.RegisterBlockClass(type.Name, type);
            }
            api.RegisterBlockEntityClass("Farmland", typeof(BlockEntityFarmland));
        }
    }
}
