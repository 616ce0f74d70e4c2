/*
 * Simulates and shows small bee particles flying from a hive block out to nearby plants and back.
 * The server ticks once per second and runs 50 sub-steps per tick. When every spawn gate passes,
 * it generates a flight path, adds the bee and broadcasts the path. Clients receive that packet in
 * HandleBeeParticleSpawn and simulate the same path every 20 ms, spawning a visual particle each
 * step. Both sides keep the mod system's GlobalActiveBees counter in step with their own list:
 * increment on add, decrement on despawn, subtract the whole list in Clear. Clear runs when the
 * block is removed or unloaded.
 */
using RoamingBees.Particles;
using RoamingBees.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace RoamingBees.Behaviors;

/// <summary>
/// Adds this hive's live bee count, target count and spawn timer to the block info text, but only
/// while entity debug mode is on.
/// </summary>
public class BlockBehaviorRoamingBees(Block block) : BlockBehavior(block)
{
    public override string? GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
    {
        if (!world.EntityDebugMode)
        {
            return base.GetPlacedBlockInfo(world, pos, forPlayer);
        }

        var blockEntityBehavior = block.GetBEBehavior<BlockEntityBehaviorRoamingBees>(pos);
        var debugInfo = $"Roaming bees: {blockEntityBehavior.ActiveBeesCount}\n";
        debugInfo += $"Target roaming bees: {blockEntityBehavior.TargetParticleCount}\n";
        // The timer can be negative after a failed spawn roll pushed the next attempt further out.
        debugInfo += $"Time since last spawn + cooldown: {blockEntityBehavior.TimeSinceLastSpawn:F1}\n";
        return base.GetPlacedBlockInfo(world, pos, forPlayer) + debugInfo;
    }
}

public class BlockEntityBehaviorRoamingBees(BlockEntity blockEntity) : BlockEntityBehavior(blockEntity), IBeeSpawnPacketReceiver
{
    /// <summary>
    /// Minimum seconds between server spawn attempts. The random starting value in [0, 1.5)
    /// staggers hives that load at the same moment.
    /// </summary>
    private const float spawn_cooldown_seconds = 1.5f;
    private static readonly System.Random random = new();

    private readonly List<InternalBeeParticle> activeBees = [];

    /// <summary>
    /// Refilled at the start of every tick in OnParticleTick. The target count and radius lookups
    /// read it, so they only see current values after that refresh.
    /// </summary>
    private readonly TreeAttribute entityAttributeSnapshot = [];
    /// <summary>
    /// Maps a facing variant value, or the "*" wildcard, to hive-local vectors. GetEntrancePosition
    /// and GetFrontDirection fall back to built-in values when a map is null or has no match.
    /// </summary>
    private Dictionary<string, Vector3>? entrancePositions;
    private string facingVariantKey = "side";
    private Dictionary<string, Vector3>? frontDirections;
    private RoamingBeesModSystem? modSystem;
    private PlantPositionRegistryModSystem? plantPositionRegistry;
    /// <summary>
    /// Cached by Update from the climate at the hive and read later in the same tick by
    /// TrySpawnNewBee.
    /// </summary>
    private float rainfall;
    private float temperature;

    public float TimeSinceLastSpawn { get; private set; } = (float)(random.NextDouble() * spawn_cooldown_seconds);
    public int ActiveBeesCount => activeBees.Count;
    public int TargetParticleCount { get; private set; }

    public const string TARGET_BEE_PARTICLE_COUNT_ATTRIBUTE = "roamingbees_targetBeeParticleCount";
    public const string RADIUS_ATTRIBUTE = "roamingbees_radius";
    public const string NETWORK_CHANNEL_NAME = "bee particle spawns";
    /// <summary>
    /// Server ticks are 50 times rarer than client ticks, and Update makes up for it with 50
    /// sub-steps per tick.
    /// </summary>
    public const int SERVER_TICK_FREQUENCY_DECREASE = 50;

    public override void Initialize(ICoreAPI api, JsonObject properties)
    {
        base.Initialize(api, properties);

        facingVariantKey = properties["facingVariantKey"].AsString("side");
        entrancePositions = properties["entrancePositions"].ParseVector3Map();
        frontDirections = properties["frontDirections"].ParseVector3Map();

        modSystem = api.ModLoader.GetModSystem<RoamingBeesModSystem>(true);
        // Registered under the hive position. Clear unregisters both this entry and the beehive
        // entry below.
        modSystem?.BeeSpawnPacketDistributor?.Register(Blockentity.Pos, this);
        plantPositionRegistry = api.GetPlantPositionRegistry();

        var radius = GetRadiusFromBlockEntity();
        plantPositionRegistry?.RegisterBeehive(Blockentity.Pos, radius);

        // 20 ms on the client; 20 × 50 = 1000 ms on the server.
        int ticksEvery = 20;
        if (api.Side == EnumAppSide.Server)
        {
            ticksEvery *= SERVER_TICK_FREQUENCY_DECREASE;
        }
        Blockentity.RegisterGameTickListener(OnParticleTick, ticksEvery);
    }

    private int GetRadiusFromBlockEntity()
    {
        // Starts from the block properties (default 10). A radius stored in the block entity's own
        // attributes overrides it. Here a fresh snapshot is taken because the shared one is still
        // empty during Initialize.
        int radius = properties[RADIUS_ATTRIBUTE].AsInt(10);

        var attributeSnapshot = new TreeAttribute();
        Blockentity.ToTreeAttributes(attributeSnapshot);
        radius = attributeSnapshot.GetAsInt(RADIUS_ATTRIBUTE, radius);

        return radius;
    }

    private int GetTargetBeeParticleCountFromBlockEntity()
    {
        int targetBees = properties[TARGET_BEE_PARTICLE_COUNT_ATTRIBUTE].AsInt(10);
        // Reads the shared snapshot, so it is only current when called after OnParticleTick
        // refreshes it.
        targetBees = entityAttributeSnapshot.GetInt(TARGET_BEE_PARTICLE_COUNT_ATTRIBUTE, targetBees);
        return targetBees;
    }

    public override void OnBlockRemoved()
    {
        Clear();
        base.OnBlockRemoved();
    }

    public override void OnBlockUnloaded()
    {
        Clear();
        base.OnBlockUnloaded();
    }

    /// <summary>
    /// Client side of the spawn broadcast. It ignores packets for other hives and packets with a
    /// null or empty path, then rebuilds the path points and starts the bee at this hive's
    /// entrance.
    /// </summary>
    public void HandleBeeParticleSpawn(BeeSpawnPacket packet)
    {
        if (Blockentity.Pos != packet.HivePosition)
        {
            return;
        }

        if (packet.Path == null)
        {
            modSystem?.Mod.Logger.Warning("Received packet with Path == null");
            return;
        }

        if (packet.Path.Length == 0)
        {
            modSystem?.Mod.Logger.Warning("Received packet with Path.Length == 0");
            return;
        }

        activeBees.Add(new InternalBeeParticle(GetEntrancePosition(), GetFrontDirection(), packet.Path.Select((x) => x.ToPoint()).ToArray()));
        if (modSystem != null)
        {
            modSystem.GlobalActiveBees++;
        }
    }

    /// <summary>
    /// Does nothing when the mod system was never found. Otherwise it removes this hive's bees from
    /// the global count before emptying the list, so the shared total stays consistent.
    /// </summary>
    public void Clear()
    {
        if (modSystem == null)
        {
            return;
        }

        modSystem.GlobalActiveBees -= activeBees.Count;
        modSystem.BeeSpawnPacketDistributor?.Unregister(Blockentity.Pos);
        plantPositionRegistry?.UnregisterBeehive(Blockentity.Pos);
        activeBees.Clear();
    }

    private void OnParticleTick(float dt)
    {
        // Vanilla skeps are skipped entirely unless enabled in config.
        if (Block is BlockSkep && !Config.Instance.EnableOnVanillaSkeps)
        {
            return;
        }

        entityAttributeSnapshot.Clear();
        Blockentity.ToTreeAttributes(entityAttributeSnapshot);

        var targetBeeParticleCount = GetTargetBeeParticleCountFromBlockEntity();
        // A non-positive target stops the whole tick, so existing bees are not stepped either.
        if (targetBeeParticleCount <= 0)
        {
            return;
        }
        TargetParticleCount = Math.Max(0, targetBeeParticleCount);

        // Skeps get their target from config instead of block entity attributes.
        if (Block is BlockSkep)
        {
            // Use this value for vanilla skeps because they don't have bees built in
            TargetParticleCount = Config.Instance.RoamingBeesPerVanillaSkep;
        }

        // Only the server spawns, so clients skip the registry lookup and pass an empty set.
        var nearbyPlantPositions = Api.Side == EnumAppSide.Server
            ? GetNearbyPlantPositions()
            : [];

        Update(dt, nearbyPlantPositions);
    }

    private void Update(float dt, IEnumerable<Vector3> nearbyPlantPositions)
    {
        // After a long pause the tick is dropped whole: no bee moves and the spawn timer does not
        // advance.
        if (dt > 10) // Avoid issues when resuming after being paused for a long time
        {
            return;
        }

        if (Api.Side == EnumAppSide.Client)
        {
            dt = Math.Min(0.5f, dt); // Avoid issues when the client framerate drops below 2fps
        }

        // Wind speed magnitude is capped at 1 and used to scale the flight noise.
        var windstrength = (float)Math.Min(Api.World.BlockAccessor.GetWindSpeedAt(Blockentity.Pos).Length(), 1.0);
        var climate = Api.World.BlockAccessor.GetClimateAt(Blockentity.Pos, EnumGetClimateMode.NowValues);
        rainfall = climate?.Rainfall ?? 0;
        // Falls back to no rain and 20 degrees when no climate data is available.
        temperature = climate?.Temperature ?? 20;

        // Iterates backwards so RemoveAt does not shift bees that have not been visited yet.
        for (int i = activeBees.Count - 1; i >= 0; i--)
        {
            var bee = activeBees[i];

            if (Api.Side == EnumAppSide.Client)
            {
                bee.Step(dt, windstrength);

                if (Config.Instance.ReceiveParticles && Api.World is IClientWorldAccessor clientWorld)
                {
                    BeeVisualParticleRenderer.Spawn(clientWorld, Blockentity.Pos, bee, Config.Instance.EyesAndAntennaeEnabled);
                }
            }

            if (Api.Side == EnumAppSide.Server)
            {
                // For example, a 1.0 s server tick becomes 50 steps of 0.02 s, matching the client
                // step size, so both sides follow the same path.
                for (int j = 0; j < SERVER_TICK_FREQUENCY_DECREASE; j++)
                {
                    bee.Step(dt / SERVER_TICK_FREQUENCY_DECREASE, windstrength);
                }
            }

            if (bee.ShouldBeDespawned && modSystem != null)
            {
                activeBees.RemoveAt(i);
                modSystem.GlobalActiveBees--;
            }
        }

        // The timer advances on both sides, but only the server uses it to spawn.
        TimeSinceLastSpawn += dt;
        if (Api.Side == EnumAppSide.Server)
        {
            TrySpawnNewBee(TargetParticleCount, nearbyPlantPositions);
        }
    }

    /// <summary>
    /// The gates are checked in order: cooldown, any plants nearby, sun above the minimum altitude,
    /// rain below the stop threshold, global cap, per-hive target. Then a random roll decides
    /// whether the spawn happens or gets a further delay.
    /// </summary>
    private void TrySpawnNewBee(int targetParticleCount, IEnumerable<Vector3> nearbyPlantPositions)
    {
        if (TimeSinceLastSpawn < spawn_cooldown_seconds)
        {
            return;
        }

        if (!nearbyPlantPositions.Any())
        {
            return;
        }
        
        var config = Config.Instance;
        
        // Sun altitude in degrees
        var sunPosition = Api.World.Calendar.GetSunPosition(new Vec3d(Blockentity.Pos.X, Blockentity.Pos.Y, Blockentity.Pos.Z), Api.World.Calendar.TotalDays);
        // Converts the sun vector's vertical component to an altitude in degrees. For example, Y =
        // 0.5 gives 30°.
        float altitudeDeg = MathF.Asin(sunPosition.Y) * 180.0f / MathF.PI;
        if (altitudeDeg <= config.SunAltitudeMinDegrees)
        {
            return;
        }
        
        if (rainfall >= config.RainfallSpawnStopThreshold)
        {
            return;
        }

        int maxGlobalActiveBees = config.MaxGlobalRoamingBees;
        if (modSystem == null)
        {
            return;
        }
        if (modSystem.GlobalActiveBees >= maxGlobalActiveBees)
        {
            return;
        }

        if (activeBees.Count >= targetParticleCount)
        {
            return;
        }

        // The penalty is 1 at the minimum altitude and falls to 0 at minimum plus range. With min
        // 5, range 20 and altitude 15, it is 1 − 0.5 = 0.5.
        var sunAltitudeCooldownPenalty = 1.0f - Math.Clamp((altitudeDeg - config.SunAltitudeMinDegrees) / config.SunAltitudeRangeDegrees, 0.0f, 1.0f);
        var sunAltitudeCooldown = sunAltitudeCooldownPenalty * config.MaxSunAltitudeCooldownPenalty;
        var rainfallCooldown = rainfall / config.RainfallSpawnStopThreshold * config.MaxRainfallCooldownPenalty + sunAltitudeCooldown;

        var temperatureSpawnRange = config.MaxTemperatureParticleSpawn - config.MinTemperatureParticleSpawn;
        // The factor is 0 at or above the maximum spawn temperature and 1 at or below the minimum.
        // With min 10, max 25 and 20 degrees, it is 5 / 15 ≈ 0.33.
        var cooldownFactor = Math.Clamp((config.MaxTemperatureParticleSpawn - temperature) / temperatureSpawnRange, 0.0f, 1.0f);
        // All three draws must pass, so a spawn succeeds with probability (1 − cooldownFactor) ×
        // (1 − penalty) × 0.7. With the numbers above that is 0.67 × 0.5 × 0.7 ≈ 0.23.
        if (!(random.NextDouble() > cooldownFactor && random.NextDouble() > sunAltitudeCooldownPenalty && random.NextDouble() > 0.3f))
        {
            // Wait more before trying again
            var extra = random.NextDouble() * 2;
            // A negative timer means the next attempt needs this delay plus the normal 1.5 s
            // cooldown. The delay grows with rain and low sun.
            TimeSinceLastSpawn = -(float)(random.NextDouble() * rainfallCooldown + extra);
            return;
        }

        var entrancePosition = GetEntrancePosition();
        var frontDirection = GetFrontDirection();
        var path = BeePathGeneration.GeneratePath(Api.World.BlockAccessor, Blockentity.Pos, entrancePosition, frontDirection, nearbyPlantPositions);

        // The timer is not reset here, so a failed path is retried on the next tick.
        if (path == null || path.Length == 0)
        {
            return;
        }
        activeBees.Add(new InternalBeeParticle(entrancePosition, frontDirection, path));
        modSystem.GlobalActiveBees++;
        TimeSinceLastSpawn = 0;
        
        if (modSystem.ServerChannel != null)
        {
            // Clients rebuild the same bee from the hive position and path in
            // HandleBeeParticleSpawn.
            var packet = new BeeSpawnPacket
            {
                HivePosition = Blockentity.Pos,
                Path = path.Select((x) => BeePlannedPathPointContract.FromPoint(x)).ToArray(),
            };
            modSystem.ServerChannel.BroadcastPacket(packet);
        }
    }

    /// <summary>
    /// Lookup order: the exact facing in the JSON map, then the "*" entry, then the hard-coded
    /// per-facing values below. Positions are in block-local coordinates.
    /// </summary>
    private Vector3 GetEntrancePosition()
    {
        var facing = GetFacing();

        if (entrancePositions != null
            && entrancePositions.TryGetValue(facing, out var fromJson)
            || entrancePositions != null
            && entrancePositions.TryGetValue("*", out fromJson))
        {
            return fromJson;
        }

        // Fallbacks, not exactly correct if the hive isn't facing north and lacks the variant state system
        return facing switch
        {
            "north" => new Vector3(0.5f, 0.2f, 0.9f),
            "east" => new Vector3(0.1f, 0.2f, 0.5f),
            "south" => new Vector3(0.5f, 0.2f, 0.1f),
            "west" => new Vector3(0.9f, 0.2f, 0.5f),
            _ => new Vector3(0.5f, 0.2f, 0.9f),
        };
    }

    /// <summary>
    /// A positive config radius wins. Otherwise the block entity attribute is used, then the
    /// properties (default 10). A radius of 0 or less means no plants at all.
    /// </summary>
    private Vector3[] GetNearbyPlantPositions()
    {
        int radius = Config.Instance.BeeRoamingRadius;
        if (radius <= 0)
        {
            radius = entityAttributeSnapshot.GetInt(RADIUS_ATTRIBUTE, properties[RADIUS_ATTRIBUTE].AsInt(10));
            if (radius <= 0)
            {
                return [];
            }
        }

        List<Vector3> nearbyPositions = [];
        var registry = Api.GetPlantPositionRegistry();
        if (registry == null)
        {
            return [];
        }
        var (flowerPositions, cropPositions, _, _) = registry.GetPlantsNearPosition(Blockentity.Pos, radius);
        foreach (var blockPos in flowerPositions.Concat(cropPositions))
        {
            // Converts world block positions to hive-local block centers. A plant at (105,70,200)
            // with the hive at (100,70,200) becomes (5.5,0.5,0.5).
            float x = blockPos.X - Blockentity.Pos.X + 0.5f;
            float y = blockPos.Y - Blockentity.Pos.Y + 0.5f;
            float z = blockPos.Z - Blockentity.Pos.Z + 0.5f;
            nearbyPositions.Add(new Vector3(x, y, z));
        }

        return nearbyPositions.ToArray();
    }

    /// <summary>
    /// Uses the same lookup order as GetEntrancePosition; the fallbacks point out of the matching
    /// entrance.
    /// </summary>
    private Vector3 GetFrontDirection()
    {
        var facing = GetFacing();

        if (frontDirections != null
            && frontDirections.TryGetValue(facing, out var direction)
            || frontDirections != null
            && frontDirections.TryGetValue("*", out direction))
        {
            return direction;
        }

        return facing switch
        {
            "north" => new Vector3(0, 0, 1),
            "east" => new Vector3(-1, 0, 0),
            "south" => new Vector3(0, 0, -1),
            "west" => new Vector3(1, 0, 0),
            _ => new Vector3(0, 0, 1),
        };
    }

    /// <summary>
    /// Reads the facing from the block's variant under the configured key, which is "side" by
    /// default. It returns "north" when the key is blank or the variant lacks it.
    /// </summary>
    private string GetFacing()
    {
        if (string.IsNullOrWhiteSpace(facingVariantKey))
        {
            return "north";
        }

        var block = Blockentity.Block;
        if (block?.Variant?.ContainsKey(facingVariantKey) == true)
        {
            return block.Variant[facingVariantKey];
        }

        return "north";
    }
}
