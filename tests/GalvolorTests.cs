using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Host;
using Xunit;

namespace Tests
{
    public class GalvolorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh game, and Dispose
        /// closes it afterwards.
        /// </summary>
        private readonly GameHost game = TestGame.Start("galvolor");
        private readonly BlockPos stone = new BlockPos(10, 50, 10);

        public GalvolorTests()
        {
            game.JoinPlayer();
            game.SetBlock("game:rock-granite", stone);
        }

        public void Dispose() => game.Dispose();

        /// <summary>
        /// Only NextDouble is overridden: each call returns the given value, so any roll made
        /// through it is fixed for the test.
        /// </summary>
        private sealed class FixedRandom(double value) : Random
        {
            public override double NextDouble() => value;
        }

        private string CodeAt(BlockPos pos) => game.BlockAt(pos).Code.ToString();

        /// <summary>A floor trough on the stone's top, filled with soil and spored.</summary>
        private BlockPos SporedFloorTrough(string soil, string spore)
        {
            game.Hold("galvolor:basetrough");
            game.Interact(stone, BlockFacing.UP);
            var trough = stone.UpCopy();
            game.Hold("game:" + soil);
            game.Interact(trough, BlockFacing.UP);
            game.Hold("galvolor:mushroomspores-" + spore);
            game.Interact(trough, BlockFacing.UP);
            // Lets due tick listeners and callbacks run; the spored-trough test checks the spored
            // block code only after such a run.
            game.Run(0.1);
            return trough;
        }

        [Fact]
        public void PlacingTroughsOnSidesAndTopUsesOneItemEach()
        {
            // The placed trough codes checked below, such as the -north suffix of the floor
            // trough, are expected with this yaw.
            game.ServerPlayer.Entity.Pos.Yaw = (float)Math.PI / 2;
            var slot = game.Hold("galvolor:basetrough", 4);

            Assert.True(game.Interact(stone, BlockFacing.EAST));
            Assert.Equal("galvolor:mwalltroughempty-west", CodeAt(stone.EastCopy()));
            Assert.True(game.Interact(stone, BlockFacing.UP));
            Assert.Equal("galvolor:mtroughempty-north", CodeAt(stone.UpCopy()));
            // Four troughs held, two placed, so two are left.
            Assert.Equal(2, slot.StackSize);

            // Placing on the stone's bottom face or on the north side of the floor trough is
            // expected to fail. The stack stays at 2 and those spots stay air.
            game.Interact(stone, BlockFacing.EAST);
            game.Interact(stone, BlockFacing.DOWN);
            game.Interact(stone.UpCopy(), BlockFacing.NORTH);
            Assert.Equal(2, slot.StackSize);
            Assert.Equal("game:air", CodeAt(stone.DownCopy()));
            Assert.Equal("game:air", CodeAt(stone.UpCopy().NorthCopy()));
        }

        [Fact]
        public void SoilTurnsTroughsIntoDirtTroughsThatKeepTheSoil()
        {
            game.Hold("galvolor:basetrough", 2);
            game.Interact(stone, BlockFacing.UP);
            game.Interact(stone, BlockFacing.WEST);
            var slot = game.Hold("game:soil-low-none", 2);

            Assert.True(game.Interact(stone.UpCopy(), BlockFacing.UP));
            Assert.Equal(1, slot.StackSize);
            game.Hold("game:soil-compost-none");
            game.Interact(stone.WestCopy(), BlockFacing.UP);

            Assert.StartsWith("galvolor:mtroughdirt-", CodeAt(stone.UpCopy()));
            Assert.Equal("galvolor:mwalltroughdirt-east", CodeAt(stone.WestCopy()));
            // Low soil shows as Low Fertility and takes 10 growth days, while compost soil shows
            // as High Fertility and takes 5.
            Assert.Equal("Soil: Low Fertility Soil", game.BlockInfo(stone.UpCopy()).Trim());
            Assert.Equal("Soil: High Fertility Soil", game.BlockInfo(stone.WestCopy()).Trim());
            Assert.Equal(10, game.Server.World.GetBlockEntity<galvolor.src.troughs.dirttrough>(stone.UpCopy()).growthDays);
            Assert.Equal(5, game.Server.World.GetBlockEntity<galvolor.src.troughs.dirttrough>(stone.WestCopy()).growthDays);
        }

        [Fact]
        public void GroundSporesGoIntoFloorTroughsOnlyAndCarrySoilAndDays()
        {
            game.Hold("galvolor:basetrough");
            game.Interact(stone, BlockFacing.UP);
            var trough = stone.UpCopy();
            game.Hold("game:soil-medium-none");
            game.Interact(trough, BlockFacing.UP);

            var wallSpores = game.Hold("galvolor:mushroomspores-shiitake");
            // Shiitake spores are refused by this floor trough: the trough stays a dirt trough and
            // the single spore item is kept.
            game.Interact(trough, BlockFacing.UP);
            Assert.StartsWith("galvolor:mtroughdirt-", CodeAt(trough));
            Assert.Equal(1, wallSpores.StackSize);

            game.Hold("galvolor:mushroomspores-fieldmushroom");
            game.Interact(trough, BlockFacing.UP);
            game.Run(0.1);
            Assert.StartsWith("galvolor:mtroughspored-", CodeAt(trough));
            var spored = game.Server.World.GetBlockEntity<galvolor.src.troughs.sporetrough>(trough);
            // Medium soil gives 7 growth days, and the soil name moves into the spored trough.
            Assert.Equal(("fieldmushroom", 7, "Medium Fertility Soil"), (spored.sporeType, spored.growthDays, spored.soilTypeFinal));
        }

        [Fact]
        public void SporedTroughGrowsOnlyInsideACellar()
        {
            var inCellar = SporedFloorTrough("soil-high-none", "fieldmushroom");
            game.SetBlock("game:rock-granite", stone.EastCopy(5));
            var outside = new BlockPos(stone.X + 5, stone.Y + 1, stone.Z);
            game.Hold("galvolor:basetrough");
            game.Interact(stone.EastCopy(5), BlockFacing.UP);
            game.Hold("game:soil-high-none");
            game.Interact(outside, BlockFacing.UP);
            game.Hold("galvolor:mushroomspores-flyagaric");
            game.Interact(outside, BlockFacing.UP);
            // The room spans x and z from 8 to 12 and y from 50 to 53. The first trough at (10,
            // 51, 10) is inside it, and the second at (15, 51, 10) is outside.
            game.Rooms.Add(new Room { Location = new Cuboidi(8, 50, 8, 12, 53, 12), IsSmallRoom = true });

            // Two days are 48 game hours. At 24 game hours per 2,880,000 ms, that is 5,760,000 ms,
            // run in 96 steps of 60 s.
            game.RunDays(2);
            Assert.Contains("Growth Stage: 2/3 days", game.BlockInfo(inCellar));
            Assert.Contains("In Cellar: True", game.BlockInfo(inCellar));
            // Brings the total to 3.1 days, past the 3 days that Terra soil (soil-high-none)
            // needs.
            game.RunDays(1.1);

            Assert.StartsWith("galvolor:mtroughfieldmushroom-", CodeAt(inCellar));
            Assert.Equal("Ready to harvest\nSoil: Terra Fertility Soil\nMushroom: fieldmushroom", game.BlockInfo(inCellar).Trim().ReplaceLineEndings("\n"));
            Assert.StartsWith("galvolor:mtroughspored-", CodeAt(outside));
            Assert.Contains("In Cellar: False", game.BlockInfo(outside));
        }

        [Theory]
        [InlineData(0.05, 1)]
        [InlineData(0.5, 0)]
        public void HarvestingWithAKnifeGivesMushroomsAndRestartsGrowth(double roll, int spores)
        {
            var trough = SporedFloorTrough("soil-high-none", "fieldmushroom");
            game.Rooms.Add(new Room { Location = new Cuboidi(8, 50, 8, 12, 53, 12), IsSmallRoom = true });
            game.RunDays(3.1);
            game.Hold("game:knife-flint");
            // The random source is set only after growing, so the fixed roll affects the harvest.
            // A roll of 0.05 yields one spore, and 0.5 yields none.
            game.Server.World.Rand = new FixedRandom(roll);

            Assert.True(game.Interact(trough, BlockFacing.UP));
            game.Run(0.1);

            Assert.Equal(3, game.Inventory.CountOf("game:mushroom-fieldmushroom-normal"));
            Assert.Equal(spores, game.Inventory.CountOf("galvolor:mushroomspores-fieldmushroom"));
            Assert.StartsWith("galvolor:mtroughspored-", CodeAt(trough));
            var restarted = game.Server.World.GetBlockEntity<galvolor.src.troughs.sporetrough>(trough);
            Assert.Equal(("fieldmushroom", 3), (restarted.sporeType, restarted.growthDays));
            // The restart day must match the current calendar day to two decimal places.
            Assert.Equal(game.Calendar.TotalDays, restarted.growthStartDay, 2);
        }

        [Theory]
        [InlineData(0.05, 1)]
        [InlineData(0.06, 0)]
        public void BreakingAWildMushroomSometimesDropsSpores(double roll, int spores)
        {
            // z is 5 for the roll 0.05 and 6 for 0.06. A roll of 0.05 yields a spore, and 0.06
            // yields none.
            var pos = new BlockPos(3, 60, (int)(roll * 100));
            game.SetBlock("game:mushroom-fieldmushroom-normal", pos);
            game.Server.World.Rand = new FixedRandom(roll);

            game.Break(pos);

            Assert.Equal("game:air", CodeAt(pos));
            // Dropped spores appear as item entities in the server world, not in the inventory.
            Assert.Equal(spores, game.Server.World.ItemEntities.Count(e => e.Itemstack.Collectible.Code.ToString() == "galvolor:mushroomspores-fieldmushroom"));
        }
    }
}
