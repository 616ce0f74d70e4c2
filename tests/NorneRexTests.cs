/*
 * Exercises the NorneRex beehive mod, with a ConfigLib stub, inside a GameHost. Each test writes a
 * NorneRex.json and starts a game on a fresh temporary folder. It places hives through player
 * interaction on a granite block, fills them with bees and frames by clicking hit points inside
 * frame slots, and runs game time. Assertions cover server and client block entities, block info
 * texts, drops, network packets, meshes and selection boxes. Hive and ClientHive read the same
 * block entity from the server and client worlds so both sides can be checked after they sync.
 * Several tests change Config.Instance mid-run to switch info verbosity or particle reception.
 */
using System.Reflection;
using System.Text;
using NorneRex;
using NorneRex.BlockEntities;
using NorneRex.Particles;
using NorneRex.Registry;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Host;
using Xunit;

namespace Tests
{
    public class NorneRexTests : IDisposable
    {
        private GameHost game;
        /// <summary>
        /// PlaceHive puts granite at the hive position's foot, which for the default hive is this
        /// rock.
        /// </summary>
        private readonly BlockPos rock = new BlockPos(0, 0, 0);
        private readonly BlockPos hive = new BlockPos(0, 1, 0);
        /// <summary>
        /// A hit point near the bottom centre, outside every frame slot: a plain click opens or
        /// closes the hive, and a ctrl click with a skep adds bees.
        /// </summary>
        private static readonly Vec3d Body = new Vec3d(0.5, 0.1, 0.5);

        public void Dispose() => game?.Dispose();

        /// <summary>Starts the game on nornerex and ConfigLib with this NorneRex.json (none when null), lets the player join.</summary>
        private void Start(string config = "{\"BeehiveRadius\": 4}")
        {
            // A unique folder per Start, so hives and config never carry over between tests.
            string data = Path.Combine(Path.GetTempPath(), "vsmods-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "ModConfig"));
            // Without a file the mod writes its defaults, which the config test reads back.
            if (config != null) File.WriteAllText(Path.Combine(data, "ModConfig", "NorneRex.json"), config);
            game = GameHost.Start(data, GameHost.ModFolder("NorneRex"), GameHost.ModFolder("stubs/ConfigLib"));
            game.JoinPlayer();
        }

        private BlockEntityReusableBeehive Hive(BlockPos pos = null) => game.Server.World.GetBlockEntity<BlockEntityReusableBeehive>(pos ?? hive);
        private BlockEntityReusableBeehive ClientHive(BlockPos pos = null) => game.Client.World.GetBlockEntity<BlockEntityReusableBeehive>(pos ?? hive);

        /// <summary>The point of frame slot i in a south-facing hive (slot 0 at the west side).</summary>
        private static Vec3d Slot(int i) => new Vec3d((2.75 + 1.5 * i) / 16, 0.6, 0.5);

        /// <summary>
        /// Every click hits the hive's north face at the given point inside the block.
        /// </summary>
        private bool Click(Vec3d at, bool shift = false, bool ctrl = false, BlockPos pos = null) =>
            game.Interact(pos ?? hive, BlockFacing.NORTH, shift, ctrl, at);

        /// <summary>A hive placed by the player on a stone at pos' foot, given a populated skep's bees, then opened.</summary>
        private void PlaceHive(BlockPos pos = null, string side = "south", bool bees = true)
        {
            // The hive is placed by the player on the top face of the granite block below it, then
            // optionally filled from a populated skep with ctrl. The last plain click opens it,
            // because a placed hive starts closed.
            pos ??= hive;
            game.SetBlock("game:rock-granite", pos.DownCopy());
            game.Hold("nornerex:beehive-" + side);
            game.Interact(pos.DownCopy(), BlockFacing.UP);
            if (bees)
            {
                game.Hold("game:skep-reed-populated-east");
                Click(Body, ctrl: true, pos: pos);
            }
            Click(Body, pos: pos);
        }

        private void Flowers(int count, int z = 2)
        {
            // Five flowers per row along x from −2 to 2, with further rows toward +z; for example,
            // flower 7 lands at (0, 1, z + 1).
            for (int i = 0; i < count; i++) game.SetBlock("game:flower-cornflower", new BlockPos(-2 + i % 5, 1, z + i / 5));
        }

        /// <summary>
        /// Compares the full path, so "filled" does not count feed frames, whose path is
        /// "beehiveframe-filled-feed".
        /// </summary>
        private static int Frames(BlockEntityReusableBeehive be, string kind) =>
            be.Inventory.Count(s => s.Itemstack?.Block.Code.Path == "beehiveframe-" + kind);

        private string HeldInfo(ItemStack stack)
        {
            var dsc = new StringBuilder();
            // Held item info needs a slot, so the stack is wrapped in a slot that has no
            // inventory.
            stack.Collectible.GetHeldItemInfo(new DummySlot(stack), dsc, game.Server.World, false);
            return dsc.ToString();
        }

        private sealed class DummySlot : ItemSlot
        {
            public DummySlot(ItemStack stack) : base(null) { Itemstack = stack; }
        }

        [Fact]
        public void HiveOpensTakesFramesPerSlotAndInBulkAndBeesFromASkep()
        {
            Start();
            PlaceHive(bees: false);
            Assert.True(ClientHive().IsOpen);
            var hand = game.Hold("nornerex:beehiveframe-empty", 4);
            // A plain click with frames in hand puts one frame into the clicked slot, and a second
            // click on that slot gives it back to the hand.
            Assert.True(Click(Slot(2)));
            Assert.Equal(3, hand.StackSize);
            Assert.Equal("nornerex:beehiveframe-empty", Hive().Inventory[2].Itemstack.Collectible.Code.ToString());
            Click(Slot(2));
            Assert.True(Hive().Inventory[2].Empty);
            Assert.Equal(4, hand.StackSize);
            // Shift-clicking also puts a frame into the slot.
            Click(Slot(6), shift: true);
            Assert.False(Hive().Inventory[6].Empty);

            // Shift plus ctrl fills the remaining frames from the hand: one frame in slot 6 plus
            // the three still held makes four, leaving none in the inventory.
            Click(Slot(0), shift: true, ctrl: true);
            Assert.Equal(4, Frames(ClientHive(), "empty"));
            Assert.Equal(0, game.Inventory.CountOf("nornerex:beehiveframe-empty"));

            // Ctrl takes only the kind already there: filled frames before empty ones
            game.Hold("nornerex:beehiveframe-filled");
            // Slot 7 now holds a filled frame, so the first ctrl click takes back only that one
            // and all four empty frames stay in place.
            Click(Slot(7));
            Click(Slot(1), ctrl: true);
            Assert.Equal(1, game.Inventory.CountOf("nornerex:beehiveframe-filled"));
            Assert.Equal(4, Frames(Hive(), "empty"));
            Click(Slot(1), ctrl: true);
            Assert.Equal(4, game.Inventory.CountOf("nornerex:beehiveframe-empty"));

            var skeps = game.Hold("game:skep-reed-populated-east", 2);
            // A populated skep adds 5000 bees and uses up one skep; a second ctrl click on a hive
            // that already has bees leaves the population at 5000.
            Click(Body, ctrl: true);
            Assert.Equal(5000, ClientHive().BeePopulation);
            Assert.Equal(1, skeps.StackSize);
            Click(Body, ctrl: true);
            Assert.Equal(5000, ClientHive().BeePopulation);

            // A plain click on the body closes the hive and plays the door sound.
            Click(Body);
            Assert.False(ClientHive().IsOpen);
            Assert.Contains("game:sounds/block/door", game.Server.World.Sounds);

            // an east-facing hive takes the frame into the slot whose box the player points at
            var east = new BlockPos(5, 1, 0);
            PlaceHive(east, "east", bees: false);
            game.Hold("nornerex:beehiveframe-empty");
            // Selection boxes from index 5 on are the frame slots, so box 5 + 2 is slot 2 of the
            // east-facing hive.
            Click(game.Client.World.GetBlock(east).GetSelectionBoxes(game.Client.World, east)[5 + 2].Center, pos: east);
            Assert.False(Hive(east).Inventory[2].Empty);
        }

        [Fact]
        public void BrokenHiveDropsItsBeesAndFramesAndPlacingItRestoresThem()
        {
            Start();
            PlaceHive();
            game.Hold("nornerex:beehiveframe-filled");
            Click(Slot(0));
            game.Hold("nornerex:beehiveframe-empty");
            Click(Slot(3));

            // Breaking a hive with bees and frames drops one item that keeps them in its
            // beehiveData attribute.
            game.Break(hive);
            Assert.Equal("game:air", game.BlockAt(hive).Code.ToString());
            var drop = Assert.Single(game.Server.World.ItemEntities).Itemstack;
            Assert.True(drop.Attributes.HasAttribute("beehiveData"));
            string info = HeldInfo(drop);
            Assert.Contains("Bee Population: 5000", info);
            Assert.Contains("Frames: 2 (1 filled)", info);
            // A merge quantity of 0 keeps two such hives from stacking, so their contents cannot
            // be combined.
            Assert.Equal(0, drop.Collectible.GetMergableQuantity(drop, drop.Clone(), EnumMergePriority.AutoMerge));

            game.Inventory.ActiveHotbarSlot.Itemstack = drop;
            // Placing the dropped hive restores the bees and puts each frame back into its old
            // slot.
            game.Interact(rock, BlockFacing.UP);
            Assert.Equal(5000, ClientHive().BeePopulation);
            Assert.Equal(1, Frames(ClientHive(), "filled"));
            Assert.Equal("nornerex:beehiveframe-empty", Hive().Inventory[3].Itemstack.Collectible.Code.ToString());

            // An empty hive drops a plain hive
            var empty = new BlockPos(5, 1, 0);
            // A hive with no bees and no frames drops without beehiveData.
            PlaceHive(empty, bees: false);
            game.Break(empty);
            Assert.False(game.Server.World.ItemEntities.Last().Itemstack.Attributes.HasAttribute("beehiveData"));
        }

        [Fact]
        public void OverDaysBeesGrowFillFramesAndEatFeedAndAGreenhouseWarmsThem()
        {
            Start("{\"BeehiveRadius\": 4, \"InitialBeePopulation\": 20000}");
            Flowers(10);
            PlaceHive();
            game.Hold("nornerex:beehiveframe-empty", 3);
            Click(Slot(0), shift: true, ctrl: true);
            // At x = 20 this hive is far from the flowers and beyond the radius of 4, so the feed
            // frame is all it has to eat.
            var fed = new BlockPos(20, 1, 0);
            PlaceHive(fed);
            game.Hold("nornerex:beehiveframe-filled-feed");
            Click(Slot(0), pos: fed);

            game.RunDays(4);
            Assert.InRange(Hive().BeePopulation, 21000, 25000);
            Assert.Equal((1, 2), (Frames(Hive(), "filled"), Frames(Hive(), "empty")));
            Assert.InRange(Hive(fed).BeePopulation, 20500, 25000);
            Assert.True(Hive(fed).TryGetCurrentFeedStatus(out double feed));
            // Four days take the feed from 1.0 to 0.6, so 0.1 per day; the feed frame test gets
            // 70% after three days at the same rate.
            Assert.Equal(0.6, feed, 2);

            // After seven more days the feed frame counts as empty, and one more day costs the
            // unfed colony over 1000 bees.
            game.RunDays(7);
            Assert.Equal(1, Frames(Hive(fed), "empty"));
            double before = Hive(fed).BeePopulation;
            game.RunDays(1);
            Assert.True(Hive(fed).BeePopulation < before - 1000);

            game.Climate.Temperature = 2;
            // A room with mostly skylights around the first hive acts as a greenhouse and warms it
            // by 5 °C.
            game.Rooms.Add(new Room { Location = new Cuboidi(-3, 0, -3, 3, 4, 3), SkylightCount = 20, NonSkylightCount = 5 });
            game.Run(6);
            // The info text is checked after another 6 s run, so the text follows the new
            // verbosity.
            Config.Instance.InformationVerbosity = 3;
            game.Run(6);
            // Growth scales with temperature in these readings: x0.70 at 7 °C, x0.20 at 2 °C, and
            // x1.00 at 20 °C in the verbosity test.
            Assert.Contains("Temperature: 7.0°C (growth x0.70)", game.BlockInfo(hive));
            Assert.Contains("Greenhouse: +5°C", game.BlockInfo(hive));
            Assert.Contains("Temperature: 2.0°C (growth x0.20)", game.BlockInfo(fed));
            game.Climate.Temperature = -2;
            Config.Instance.InformationVerbosity = 1;
            // At −2 °C outside, the greenhouse hive is still at 3 °C and only grows slower, while
            // the hive outside the room overwinters.
            game.Run(6);
            Assert.Contains("Cold: the colony grows slower.", game.BlockInfo(hive));
            Assert.Contains("Too cold: the bees are overwintering.", game.BlockInfo(fed));
        }

        [Fact]
        public void InfoTextFollowsTheVerbosity()
        {
            Start("{\"BeehiveRadius\": 4, \"InformationVerbosity\": 0}");
            Flowers(8);
            game.SetBlock("game:farmland-high", new BlockPos(2, 0, -2));
            game.SetBlock("game:crop-flax-1", new BlockPos(2, 1, -2));
            PlaceHive(bees: false);
            game.Run(6);
            // Verbosity 0 shows no info text at all.
            Assert.Equal("", game.BlockInfo(hive));
            Config.Instance.InformationVerbosity = 1;
            game.Run(6);
            Assert.Contains("No bees.", game.BlockInfo(hive));

            game.Hold("game:skep-reed-populated-east");
            Click(Body, ctrl: true);
            game.Hold("nornerex:beehiveframe-empty");
            Click(Slot(0));
            // Each level adds text on top of the lower ones: level 1 is checked as the exact
            // start, and higher levels are checked only for containing their parts. Eight flowers
            // plus one crop count as an effective 8.5, so a crop weighs half a flower.
            var expected = new Dictionary<int, string[]>
            {
                [1] = new[] { "Population: low\nFlowers: 8, crops: 1\nNext frame filled in about 12 days.\nFilling empty frames is costing growth.\nThe colony grows slowly.\n" },
                [2] = new[] { "Population: 5,0", "\nFilling frame: 0.0% (11.8 days left)\nFilling empty frames is costing growth.\nDaily change: +125 (+379 born, -254 died)\n" },
                [3] = new[] { " / 50,000 bees (production x0.2)\nFlowers: 8, crops: 1 (effective 8.5, production x0.8)\nFrames: 1 empty\n",
                    "Temperature: 20.0°C (growth x1.00)\nHoney: 0.09 frames/day (11.8 days per frame)\n" },
                [4] = new[] { "Scouting progress: 100.0% (+ ", "Active bee particles: " },
            };
            foreach (var (verbosity, parts) in expected)
            {
                Config.Instance.InformationVerbosity = verbosity;
                // Five seconds let the hive rebuild its info after the verbosity changes.
                game.Run(5);
                string info = game.BlockInfo(hive).ReplaceLineEndings("\n");
                Assert.StartsWith(verbosity == 1 ? parts[0] : "", info);
                Assert.All(parts, part => Assert.Contains(part, info));
            }
        }

        [Fact]
        public void ScanFindsPlantsAroundTheHiveAndPlantsTellTheHivesInRange()
        {
            Start();
            Flowers(3);
            // Tall grass is not counted as a flower.
            game.SetBlock("game:tallgrass-medium", new BlockPos(-1, 1, -1));
            game.SetBlock("game:crop-flax-1", new BlockPos(2, 1, -2));
            game.SetBlock("game:farmland-high", new BlockPos(2, 0, -2));
            // Under a soil floor (soil on soil) the column is skipped
            game.SetBlock("game:soil-low-none", new BlockPos(-2, 1, 0));
            game.SetBlock("game:soil-low-none", new BlockPos(-2, 0, 0));
            game.SetBlock("game:flower-cornflower", new BlockPos(-2, -1, 0));
            PlaceHive(bees: false);
            // The scan runs over time: after 0.1 s it is still incomplete, and after 15 s it has
            // counted the three flowers and the flax crop.
            game.Run(0.1);
            Assert.True(Hive().GetScanningProgress() < 1);
            game.Run(15);
            Assert.Equal(1, Hive().GetScanningProgress());
            Assert.Equal((3, 1), (ClientHive().FlowersAround, ClientHive().CropsAround));

            // Placing a flower at (1,1,1) while breaking one flower and the crop leaves three
            // flowers and no crops after the next update.
            game.Hold("game:flower-cornflower");
            game.Interact(new BlockPos(1, 0, 1), BlockFacing.UP);
            game.Break(new BlockPos(-2, 1, 2));
            game.Break(new BlockPos(2, 1, -2));
            game.Run(6);
            Assert.Equal((3, 0), (ClientHive().FlowersAround, ClientHive().CropsAround));

            // Plants report how many hives they are in range of; the farmland's bonus stays at +0%
            // with only the hive that has no bees.
            Assert.Equal("In range of 1 beehive as a flower", game.BlockInfo(new BlockPos(1, 1, 1)));
            Assert.Equal("In range of 1 beehive (+0% growth speed)", game.BlockInfo(new BlockPos(2, 0, -2)));
            // A second hive, with bees, brings both plants into range of two hives and gives the
            // farmland +20% growth speed.
            PlaceHive(new BlockPos(3, 1, 0));
            game.SetBlock("game:crop-flax-1", new BlockPos(2, 1, -2));
            Assert.Equal("In range of 2 beehives as a crop", game.BlockInfo(new BlockPos(2, 1, -2)));
            Assert.Equal("In range of 2 beehives (+20% growth speed)", game.BlockInfo(new BlockPos(2, 0, -2)));

            // a hive on a soil floor: its scan is complete only once it has reached the flower it checks last, straight above
            var onSoil = new BlockPos(40, 1, 0);
            // A 7×7 soil floor two blocks deep under the hive, with the only flower three blocks
            // above the hive.
            for (int x = -3; x <= 3; x++)
                for (int z = -3; z <= 3; z++)
                    for (int y = 1; y <= 2; y++) game.SetBlock("game:soil-low-none", onSoil.AddCopy(x, -y, z));
            game.SetBlock("game:flower-cornflower", onSoil.UpCopy(4));
            PlaceHive(onSoil, bees: false);
            // The registry is a non-public property of the mod system, so it is read through
            // reflection.
            var registry = (PlantPositionRegistry)typeof(NorneRexModSystem).GetProperty("PlantPositionRegistry", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(game.Server.ModLoader.GetModSystem<NorneRexModSystem>());
            float progress = 0;
            int flowers = 0;
            // Steps of 0.02 s until the scan reports completion, capped at 1000 steps; it must
            // then report the one flower.
            for (int tick = 0; progress < 1 && tick < 1000; tick++)
            {
                game.Run(0.02);
                (flowers, _, progress, _) = registry.GetPlantCountsNearPosition(onSoil, 4);
            }
            Assert.Equal((1, 1f), (flowers, progress));
        }

        [Fact]
        public void FarmlandNearAPopulatedHiveGrowsItsCropFaster()
        {
            Start();
            var near = new BlockPos(2, 0, 2);
            var far = new BlockPos(30, 0, 0);
            var thin = new BlockPos(0, 1, 30);
            foreach (var farmland in new[] { near, far })
            {
                game.SetBlock("game:farmland-high", farmland);
                game.SetBlock("game:crop-flax-1", farmland.UpCopy());
            }
            PlaceHive();
            // This hive has no bees, and its nearby farmland keeps a growth rate of exactly 1.
            PlaceHive(thin, bees: false);
            game.SetBlock("game:farmland-high", thin.AddCopy(1, -1, 1));

            game.RunHours(15);
            double nearGrowth = game.Server.World.GetBlockEntity<BlockEntityFarmland>(near).GrowthProgress;
            double farGrowth = game.Server.World.GetBlockEntity<BlockEntityFarmland>(far).GrowthProgress;
            // Farmland near the populated hive grows 1.2 times as fast as farmland 30 blocks away,
            // and six more hours are enough for only the near crop to reach stage 2.
            Assert.Equal(1.2, nearGrowth / farGrowth, 2);
            Assert.Equal(1f, game.Server.World.GetBlockEntity<BlockEntityFarmland>(thin.AddCopy(1, -1, 1)).GetGrowthRate(EnumSoilNutrient.N));
            game.RunHours(6);
            Assert.Equal("game:crop-flax-2", game.BlockAt(near.UpCopy()).Code.ToString());
            Assert.Equal("game:crop-flax-1", game.BlockAt(far.UpCopy()).Code.ToString());
        }

        [Fact]
        public void BeeFlightsGoFromTheServerToTheClientsParticles()
        {
            Start("{\"BeehiveRadius\": 4, \"InitialBeePopulation\": 20000}");
            Flowers(5);
            PlaceHive();
            // With rainfall at 0.5 the bees stay home, so no spawn packets arrive in 20 s.
            game.Climate.Rainfall = 0.5f;
            game.Run(20);
            var channel = game.Client.Network.GetChannel("bee particle spawns");
            Assert.Empty(channel.Received);

            game.Climate.Rainfall = 0;
            game.Run(20);
            // In dry weather the server sends a flight path with more than two points, ending in a
            // slowdown point, and both sides track active particle groups.
            var packet = Assert.IsType<BeeSpawnPacket>(channel.Received.First());
            Assert.Equal(hive, packet.HivePosition);
            Assert.True(packet.Path.Length > 2);
            Assert.True(packet.Path.Last().IsSlowdown);
            Assert.True(Hive().ActiveBeeParticleGroupsCount > 0);
            Assert.True(ClientHive().ActiveBeeParticleGroupsCount > 0);
            var bee = game.Client.World.Particles.Last();
            // The newest particle starts within 6 blocks of the hive's centre.
            Assert.InRange(bee.MinPos.DistanceTo(new Vec3d(0.5, 1.5, 0.5)), 0, 6);

            // With reception off, the particle count stops changing after one more second.
            Config.Instance.ReceiveParticles = false;
            game.Run(1);
            int particles = game.Client.World.Particles.Count;
            game.Run(5);
            Assert.Equal(particles, game.Client.World.Particles.Count);
        }

        [Fact]
        public void BeePathsGoAroundAWallToTheFlower()
        {
            Start();
            game.SetBlock("game:flower-cornflower", new BlockPos(0, 1, -4));
            var entrance = new System.Numerics.Vector3(0.5f, 0.2f, 0.1f);
            var flower = new[] { new System.Numerics.Vector3(0.5f, 0.5f, -3.5f) };
            // The path starts at the entrance facing −Z toward a flower 3.5 blocks north; with
            // nothing in the way it goes straight there and ends back at the entrance.
            var open = BeePathGeneration.GeneratePath(game.Server.World, hive, entrance, -System.Numerics.Vector3.UnitZ, flower);
            Assert.False(open[0].IsIntermediate);
            Assert.Equal(entrance, open.Last().Position);

            // A 3×3 granite wall at z = −2 forces an intermediate first waypoint, which is
            // hive-relative and lies in air.
            for (int x = -1; x <= 1; x++)
                for (int y = 1; y <= 3; y++) game.SetBlock("game:rock-granite", new BlockPos(x, y, -2));
            var around = BeePathGeneration.GeneratePath(game.Server.World, hive, entrance, -System.Numerics.Vector3.UnitZ, flower);
            Assert.True(around[0].IsIntermediate);
            var waypoint = around[0].Position;
            Assert.Equal("game:air", game.BlockAt(hive.AddCopy(waypoint.X, waypoint.Y, waypoint.Z)).Code.ToString());
        }

        [Fact]
        public void ConfigIsWrittenSentToThePlayerAndChangedThroughConfigLib()
        {
            Start(null);
            string file = Path.Combine(Vintagestory.API.Config.GamePaths.ModConfig, "NorneRex.json");
            // Without a config file, the defaults, such as a radius of 35, are written to the mod
            // config folder, and the joined player receives exactly one config packet.
            Assert.Contains("\"BeehiveRadius\": 35", File.ReadAllText(file));
            var received = game.Client.Network.GetChannel(NorneRexModSystem.CONFIG_CHANNEL_NAME).Received;
            Assert.IsType<Config>(Assert.Single(received));

            var configLib = game.Server.ModLoader.GetModSystem<ConfigLib.ConfigLibModSystem>();
            // A ConfigLib change is sent to the player again and also updates Config.Instance.
            configLib.ChangeSetting("nornerex", "BeehiveRadius", 9);
            Assert.Equal(9, ((Config)received.Last()).BeehiveRadius);
            Assert.Equal(9, Config.Instance.BeehiveRadius);

            // the player takes the server's config and keeps its own look settings
            (Config.Instance.ReceiveParticles, Config.Instance.EyesAndAntennaeEnabled, Config.Instance.InformationVerbosity) = (false, true, 4);
            ((ServerNetworkChannel)game.Server.Network.GetChannel(NorneRexModSystem.CONFIG_CHANNEL_NAME)).BroadcastPacket(new Config { BeehiveRadius = 12 });
            Assert.Equal((12, false, true, 4), (Config.Instance.BeehiveRadius, Config.Instance.ReceiveParticles,
                Config.Instance.EyesAndAntennaeEnabled, Config.Instance.InformationVerbosity));
        }

        [Fact]
        public void FeedFrameTellsTheFeedLeft()
        {
            Start();
            PlaceHive();
            var hand = game.Hold("nornerex:beehiveframe-filled-feed");
            // A fresh feed frame shows no held info; taking it back after three days in a
            // populated hive shows the feed left.
            Assert.Equal("", HeldInfo(hand.Itemstack));
            Click(Slot(4));
            game.RunDays(3);
            Click(Slot(4));
            Assert.Equal("Feed left: 70%", HeldInfo(hand.Itemstack).Trim());
        }

        [Fact]
        public void ClientDrawsTheHiveOpenOrClosedWithItsFramesAndHelps()
        {
            Start();
            PlaceHive(side: "north", bees: false);
            var block = game.Client.World.GetBlock(hive);
            var tesselator = game.Client.Tesselator;
            // The open north-facing hive without frames meshes as 5 cuboids × 6 faces × 4 vertices
            // = 120 vertices, and makes no ambient sound without bees.
            Assert.Equal(5 * 6 * 4, tesselator.TesselatePlacedBlock(hive).VerticesCount);
            Assert.Equal(0f, block.GetAmbientSoundStrength(game.Client.World, hive));
            Assert.Contains(block.GetPlacedBlockInteractionHelp(game.Client.World, new BlockSelection(hive, BlockFacing.NORTH) { HitPosition = Body }, game.ClientPlayer),
                wi => wi.HotKeyCode == "ctrl" && wi.Itemstacks?.Length == 2);

            game.Hold("nornerex:beehiveframe-filled-feed");
            // For a north-facing hive slot 0 is at x = 13.25/16, the mirror of south slot 7, and
            // slot 1 is at 11.75/16.
            var northSlot0 = new Vec3d(13.25 / 16, 0.6, 0.5);
            Click(northSlot0);
            game.Hold("nornerex:beehiveframe-filled");
            Click(new Vec3d(11.75 / 16, 0.6, 0.5));
            Assert.Equal(1, Frames(Hive(), "filled"));
            var mesh = tesselator.TesselatePlacedBlock(hive);
            // Each frame adds 6 × 4 = 24 vertices. Vertices 120 to 143 belong to the frame in
            // north slot 0 and must stay within 12.5/16..14/16 on x and 6/16..14/16 on y.
            Assert.Equal(5 * 6 * 4 + 2 * 6 * 4, mesh.VerticesCount);
            for (int v = 5 * 6 * 4; v < 6 * 6 * 4; v++)  // the frame of north slot 0 lies within that slot
            {
                Assert.InRange(mesh.xyz[3 * v], 12.5f / 16 - 1e-4f, 14f / 16 + 1e-4f);
                Assert.InRange(mesh.xyz[3 * v + 1], 6f / 16 - 1e-4f, 14f / 16 + 1e-4f);
            }

            var boxes = block.GetSelectionBoxes(game.Client.World, hive);
            // An open hive has 13 selection boxes, 5 for the body and 8 for slots, and box 5
            // starts at 12.5/16, so it is north slot 0.
            Assert.Equal(13, boxes.Length);
            Assert.Equal(12.5f / 16, boxes[5].X1, 4);
            Assert.True(block.DoParticalSelection(game.Client.World, hive));
            game.ClientPlayer.CurrentBlockSelection = new BlockSelection(hive, BlockFacing.NORTH) { HitPosition = northSlot0 };
            // The selection colour depends on the hovered slot: red 0.8 and green 0.2 over the
            // feed frame, red 0.6 over the filled frame, and red 0 over the body.
            Assert.Equal((0.8f, 0.2f), (block.GetSelectionColor(game.Client, hive).R, block.GetSelectionColor(game.Client, hive).G));
            game.ClientPlayer.CurrentBlockSelection.HitPosition = new Vec3d(11.75 / 16, 0.6, 0.5);
            Assert.Equal(0.6f, block.GetSelectionColor(game.Client, hive).R);
            game.ClientPlayer.CurrentBlockSelection.HitPosition = Body;
            Assert.Equal(0f, block.GetSelectionColor(game.Client, hive).R);
            Assert.Contains(block.GetPlacedBlockInteractionHelp(game.Client.World, game.ClientPlayer.CurrentBlockSelection, game.ClientPlayer),
                wi => wi.ActionLangCode == "blockhelp-door-openclose");

            game.Hold("game:skep-papyrus-populated-north");
            Click(Body, ctrl: true);
            // Bees from a papyrus skep raise the ambient sound strength to 0.5.
            Assert.Equal(0.5f, block.GetAmbientSoundStrength(game.Client.World, hive));
            Click(Body);
            // Once closed, the hive meshes as 6 cuboids, 144 vertices, without frames, and offers
            // 6 selection boxes instead of 13.
            Assert.Equal(6 * 6 * 4, tesselator.TesselatePlacedBlock(hive).VerticesCount);
            Assert.Equal(6, block.GetSelectionBoxes(game.Client.World, hive).Length);
        }
    }
}
