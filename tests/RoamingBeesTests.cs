/*
 * Integration tests that start a hosted game with the NorneRex and RoamingBees mods and the
 * stubs/ConfigLib folder, place a populated reed skep among plants, advance time with Run and
 * check what server and client end up with. xUnit builds a new class instance for each test, so
 * each test gets its own host, and Dispose shuts it down afterwards. The helpers build the usual
 * plant layout, collect the bee spawn packets the client has received, and fetch the skep's
 * roaming-bee behavior from either the server or the client world. The checks cover the plant
 * registry's counts and scan progress, packet contents, drawn particles, the debug block info and
 * how config moves between file, ConfigLib, server and client.
 */
using ConfigLib;
using NorneRex.BlockEntities;
using NorneRex.Particles;
using RoamingBees;
using RoamingBees.Behaviors;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.Host;
using Xunit;
using RoamingConfig = RoamingBees.Config;

namespace Tests
{
    public class RoamingBeesTests : IDisposable
    {
        /// <summary>
        /// One host per test instance. The folders are passed to TestGame.Start, which gives each
        /// host a fresh temporary data folder.
        /// </summary>
        private readonly GameHost game = TestGame.Start("NorneRex", "RoamingBees", "stubs/ConfigLib");
        /// <summary>
        /// Every test and helper treats this position as the skep.
        /// </summary>
        private readonly BlockPos skep = new BlockPos(0, 5, 0);

        /// <summary>
        /// Shutting the host down here leaves nothing running for the next test, which starts its
        /// own host.
        /// </summary>
        public void Dispose() => game.Dispose();

        /// <summary>A populated skep with a cornflower and a crop within its radius (8) and a cornflower beyond it.</summary>
        private void SkepAmongPlants()
        {
            game.SetBlock("game:skep-reed-populated-north", skep);
            // Offset (3,0,1) lies inside radius 8, so this flower should be counted.
            game.SetBlock("game:flower-cornflower", skep.AddCopy(3, 0, 1));
            // Offset (-2,0,2) gives the single crop within the radius.
            game.SetBlock("game:crop-flax-1", skep.AddCopy(-2, 0, 2));
            // Offset (9,0,0) lies past radius 8 on the x axis, so the counts must leave it out.
            game.SetBlock("game:flower-cornflower", skep.AddCopy(9, 0, 0));
        }

        /// <summary>
        /// Returns every spawn packet the client has received on this channel since the game
        /// started, not just those from the last Run. An empty result therefore means no spawn has
        /// happened at all.
        /// </summary>
        private List<BeeSpawnPacket> BeePackets() =>
            game.Client.Network.GetChannel("bee particle spawns").Received.OfType<BeeSpawnPacket>().ToList();

        /// <summary>
        /// The same lookup serves both sides, because the skep's block entity and its behavior
        /// exist on the server and on the client.
        /// </summary>
        private BlockEntityBehaviorRoamingBees Bees(HostWorld world) =>
            world.GetBlockEntity(skep).GetBehavior<BlockEntityBehaviorRoamingBees>();

        [Fact]
        public void PopulatedSkepSendsRoamingBeesToRegisteredPlantsAndTheClientDrawsThem()
        {
            SkepAmongPlants();
            // The flower sits at offset (1,-3,1), with soil at (1,-1,1) and (1,-2,1) stacked above
            // it.
            var buried = skep.AddCopy(1, -3, 1); // under a soil floor, which the scan skips
            game.SetBlock("game:soil-medium-none", buried.UpCopy(2));
            game.SetBlock("game:soil-medium-none", buried.UpCopy());
            game.SetBlock("game:flower-cornflower", buried);
            game.JoinPlayer();
            game.Run(60);

            var registry = game.Server.ModLoader.GetModSystem<PlantPositionRegistryModSystem>();
            var (flowers, crops, scanProgress, _) = registry.GetPlantCountsNearPosition(skep, 8);
            // Only the flower at (3,0,1) and the flax count. The buried flower and the one at
            // distance 9 do not, and a progress of 1 means the scan has finished.
            Assert.Equal((1, 1, 1f), (flowers, crops, scanProgress));

            var packets = BeePackets();
            Assert.NotEmpty(packets);
            Assert.All(packets, p => Assert.Equal(skep, p.HivePosition));
            var home = packets[0].Path.Last().Position; // the north skep's entrance from the patch's entrancePositions
            Assert.Equal((0.5f, 0.1f, 0.9f), (home.X, home.Y, home.Z));
            // The server-side target equals the per-skep config value. The two checks after it
            // show the client both tracks bees and draws particles.
            Assert.Equal(RoamingConfig.Instance.RoamingBeesPerVanillaSkep, Bees(game.Server.World).TargetParticleCount);
            Assert.True(Bees(game.Client.World).ActiveBeesCount > 0);
            Assert.NotEmpty(game.Client.World.Particles);
        }

        [Fact]
        public void PlantScanOfASkepOnASoilFloorIsCompleteOnlyOnceItReachedItsLastPosition()
        {
            // Lays a 7 by 7 soil floor two blocks deep under the skep, at x and z from -3 to 3 and
            // y offsets -1 and -2.
            for (int x = -3; x <= 3; x++)
                for (int z = -3; z <= 3; z++)
                    for (int y = 1; y <= 2; y++) game.SetBlock("game:soil-medium-none", skep.AddCopy(x, -y, z));
            game.SetBlock("game:flower-cornflower", skep.UpCopy(8)); // straight above at the radius: the scan's last position
            game.SetBlock("game:skep-reed-populated-north", skep);
            var registry = game.Server.ModLoader.GetModSystem<PlantPositionRegistryModSystem>();
            float progress = 0;
            int flowers = 0;
            // Polls in 0.02-second steps until progress reaches 1, or gives up after 1000 steps,
            // which is 20 seconds of game time.
            for (int tick = 0; progress < 1 && tick < 1000; tick++)
            {
                game.Run(0.02);
                (flowers, _, progress, _) = registry.GetPlantCountsNearPosition(skep, 8);
            }
            // The flower at the last position is counted only if the scan really reached it before
            // reporting full progress.
            Assert.Equal((1, 1f), (flowers, progress));
        }

        [Fact]
        public void BeePastItsLastPathPointIdlesWithoutATarget()
        {
            var plant = new BeePlannedPathPoint(new System.Numerics.Vector3(3.5f, 0.5f, 3.5f), IsIntermediate: false, IsSlowdown: false);
            // The bee starts at (0.5,0.2,0.9), heading along +Z, with one non-intermediate plant
            // point at (3.5,0.5,3.5) as its whole path.
            var bee = new RoamingBees.Particles.InternalBeeParticle(new System.Numerics.Vector3(0.5f, 0.2f, 0.9f), System.Numerics.Vector3.UnitZ, new[] { plant });
            // 3000 steps of 0.02 seconds simulate 60 seconds, far more than a flight of about four
            // blocks needs.
            for (int i = 0; i < 3000; i++) bee.Step(0.02f, 0);
            Assert.Null(bee.Target);
        }

        [Fact]
        public void NorneRexHivesKeepTheirBeesBesideRoamingBeesOnTheSameChannel()
        {
            SkepAmongPlants();
            game.JoinPlayer();
            // These NorneRex settings are changed before the hive is placed.
            NorneRex.Config.Instance.BeehiveRadius = 4;
            NorneRex.Config.Instance.InitialBeePopulation = 20000;
            var hive = skep.AddCopy(2, 0, -2);
            game.SetBlock("game:rock-granite", hive.DownCopy());
            game.Hold("nornerex:beehive-south");
            game.Interact(hive.DownCopy(), BlockFacing.UP);
            game.Hold("game:skep-reed-populated-east");
            // This ctrl interaction uses the held east-facing populated skep on the hive's north
            // face, at the given hit position.
            game.Interact(hive, BlockFacing.NORTH, ctrl: true, hitPosition: new Vec3d(0.5, 0.1, 0.5));
            game.Run(60);

            // Spawn packets from exactly these two positions show that both kinds of hive send on
            // the one channel.
            Assert.Equal(new HashSet<BlockPos> { skep, hive }, BeePackets().Select(p => p.HivePosition).ToHashSet());
            Assert.True(Bees(game.Client.World).ActiveBeesCount > 0);
            Assert.True(game.Client.World.GetBlockEntity<BlockEntityReusableBeehive>(hive).ActiveBeeParticleGroupsCount > 0);
        }

        [Fact]
        public void NoBeesFlyWhenVanillaSkepsAreOffOrItRainsOrNoPlantIsInTheRadius()
        {
            SkepAmongPlants();
            game.JoinPlayer();
            // Each of the three phases that follow must leave the packet list empty. The list
            // accumulates, so a single spawn in any phase would fail every later check.
            RoamingConfig.Instance.EnableOnVanillaSkeps = false;
            game.Run(10);
            Assert.Empty(BeePackets());

            RoamingConfig.Instance.EnableOnVanillaSkeps = true;
            // Rainfall only 0.1 above the threshold is already enough to stop spawning.
            game.Climate.Rainfall = RoamingConfig.Instance.RainfallSpawnStopThreshold + 0.1f;
            game.Run(10);
            Assert.Empty(BeePackets());

            game.Climate.Rainfall = 0;
            RoamingConfig.Instance.BeeRoamingRadius = 2; // over the block's own radius, and short of every plant
            // The timer is read before the 20-second run. It must keep growing while no bee
            // spawns.
            float waited = Bees(game.Server.World).TimeSinceLastSpawn;
            game.Run(20);
            Assert.Empty(BeePackets());
            Assert.InRange(Bees(game.Server.World).TimeSinceLastSpawn - waited, 19.5f, 20.5f); // the server's second-long ticks count whole
        }

        [Fact]
        public void RoamingBeesFollowTheirOwnParticleSettingsNotNorneRexs()
        {
            SkepAmongPlants();
            game.JoinPlayer();
            NorneRex.Config.Instance.ReceiveParticles = false;
            game.Run(60);
            Assert.True(Bees(game.Client.World).ActiveBeesCount > 0);
            // Eye particles are recognised by their MinSize being equal to EyeSize.
            Assert.DoesNotContain(game.Client.World.Particles, p => p.MinSize == BeeVisualParticleRenderer.EyeSize);

            RoamingConfig.Instance.EyesAndAntennaeEnabled = true;
            game.Run(1);
            Assert.Contains(game.Client.World.Particles, p => p.MinSize == BeeVisualParticleRenderer.EyeSize);

            RoamingConfig.Instance.ReceiveParticles = false;
            // Once RoamingBees' own ReceiveParticles is false, another 10 seconds must add no
            // particles on the client.
            int drawn = game.Client.World.Particles.Count;
            game.Run(10);
            Assert.Equal(drawn, game.Client.World.Particles.Count);
        }

        [Fact]
        public void SkepShowsItsBeesOnlyInEntityDebugMode()
        {
            SkepAmongPlants();
            game.JoinPlayer();
            game.Run(5);
            // Without entity debug mode the block info has no roaming-bee lines.
            Assert.DoesNotContain("Roaming bees", game.BlockInfo(skep));

            game.Client.World.EntityDebugMode = true;
            string info = game.BlockInfo(skep);
            // The count shown must match the client behavior's live count, and each line ends with
            // a newline.
            Assert.Contains($"Roaming bees: {Bees(game.Client.World).ActiveBeesCount}\n", info);
            Assert.Contains($"Target roaming bees: {RoamingConfig.Instance.RoamingBeesPerVanillaSkep}\n", info);
        }

        [Fact]
        public void ConfigIsCreatedSentToTheJoiningPlayerAndChangedThroughConfigLib()
        {
            string file = Path.Combine(GamePaths.ModConfig, "RoamingBees.json");
            Assert.True(File.Exists(file));
            var configLib = game.Server.ModLoader.GetModSystem<ConfigLibModSystem>();

            // the values ConfigLib holds when it has loaded are assigned
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"MaxGlobalRoamingBees\": 200", "\"MaxGlobalRoamingBees\": 50"));
            // Calling ConfigLib's server start again makes it read the edited file and assign the
            // values to the config.
            configLib.StartServerSide(game.Server);
            Assert.Equal(50, RoamingConfig.Instance.MaxGlobalRoamingBees);

            // the player takes the server's config and keeps its own look settings
            (RoamingConfig.Instance.ReceiveParticles, RoamingConfig.Instance.EyesAndAntennaeEnabled) = (false, true);
            game.JoinPlayer();
            var received = game.Client.Network.GetChannel(RoamingBeesModSystem.CONFIG_CHANNEL_NAME).Received;
            // Joining delivers exactly one config packet.
            Assert.Single(received);
            ((ServerNetworkChannel)game.Server.Network.GetChannel(RoamingBeesModSystem.CONFIG_CHANNEL_NAME)).BroadcastPacket(new RoamingConfig { BeeRoamingRadius = 6 });
            // The packet carries radius 6 and the 200 of a new RoamingConfig, which replace the
            // synced values. The two local look settings stay as they were.
            Assert.Equal((6, 200, false, true), (RoamingConfig.Instance.BeeRoamingRadius, RoamingConfig.Instance.MaxGlobalRoamingBees,
                RoamingConfig.Instance.ReceiveParticles, RoamingConfig.Instance.EyesAndAntennaeEnabled));

            configLib.ChangeSetting("roamingbees", "BeeRoamingRadius", 4);
            // After the ConfigLib change the radius is 4, and MaxGlobalRoamingBees is back to the
            // 50 that ConfigLib loaded.
            Assert.Equal((4, 50), (RoamingConfig.Instance.BeeRoamingRadius, RoamingConfig.Instance.MaxGlobalRoamingBees));
            // The change is also sent to the client, since the newest config packet carries radius
            // 4.
            Assert.Equal(4, ((RoamingConfig)received.Last()).BeeRoamingRadius);
        }
    }
}
