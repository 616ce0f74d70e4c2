using NorneRex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace NorneRex.Particles;

// Manages bee visual particles for one beehive.
// The server decides when a bee leaves and plans its path; clients receive the path and draw the bee.
public class HiveParticlesManager : IBeeSpawnPacketReceiver
{
    /// <summary>
    /// Minimum gap between spawns. A missed roll can push the wait further past this.
    /// </summary>
    private const float spawn_cooldown_seconds = 1.5f; // One new bee can appear at most once every 1.5 seconds.

    public const string NETWORK_CHANNEL_NAME = "bee particle spawns";

    // Number of smaller steps the server splits each bee step into.
    public const int SERVER_TICK_FREQUENCY_DECREASE = 50;

    private static readonly Random random = new();

    private readonly ICoreAPI api;
    private readonly BlockPos hivePosition;
    private readonly string facing;

    private readonly List<InternalBeeParticle> activeBees = [];
    private readonly NorneRexModSystem? modSystem;

    // Weather conditions at the hive, refreshed on every update.
    private float windSpeed;
    private float rainfall;
    private float temperature;

    public int ActiveBeesCount => activeBees.Count;

    /// <summary>
    /// Starts at a random point inside the cooldown, so hives created together do not all become
    /// ready on the same update.
    /// </summary>
    public float TimeSinceLastSpawn { get; private set; } = (float)(random.NextDouble() * spawn_cooldown_seconds);

    public HiveParticlesManager(
        ICoreAPI api,
        BlockPos hivePosition,
        string facing
    )
    {
        this.api = api;
        this.hivePosition = hivePosition;
        this.facing = facing;

        modSystem = api.GetThisModSystem();
        modSystem?.BeeSpawnPacketDistributor?.Register(hivePosition, this);
    }

    public void Update(float dt, int beePopulation, IEnumerable<Vector3> nearbyPlantPositions)
    {
        // A gap over 10 seconds is dropped entirely: bees are not stepped and the spawn timer does
        // not advance.
        if (dt > 10)
        {
            return;
        }

        if (api.Side is EnumAppSide.Client)
        {
            // Capping client steps at 0.5 s limits a bee at MaxSpeedTraveling (2) to 1 block of
            // movement per update.
            dt = Math.Min(0.5f, dt);
        }

        var wind = api.World.BlockAccessor.GetWindSpeedAt(hivePosition);
        // Capped at 1 so bee noise strength stays between its base and maximum config values.
        windSpeed = (float)Math.Min(wind.Length(), 1);

        var climate = api.World.BlockAccessor.GetClimateAt(hivePosition);
        rainfall = climate?.Rainfall ?? 0;
        // Missing climate data counts as dry and 20 degrees.
        temperature = climate?.Temperature ?? 20;

        // Every active bee keeps stepping until it should be despawned.
        for (var i = activeBees.Count - 1; i >= 0; i--)
        {
            var bee = activeBees[i];

            // Draws bees on the client only; the server has no particle access when stepping bee logic.
            if (api.Side is EnumAppSide.Client)
            {
                bee.Step(dt, windSpeed);

                if (Config.Instance.ReceiveParticles)
                {
                    if (api.World is IClientWorldAccessor world)
                    {
                        BeeVisualParticleRenderer.Spawn(world, hivePosition, bee);
                    }
                }
            }

            // On the server the step is split into smaller substeps.
            if (api.Side is EnumAppSide.Server)
            {
                for (var j = 0; j < SERVER_TICK_FREQUENCY_DECREASE; j++)
                {
                    // Splits the update into 50 substeps, e.g. dt 0.5 becomes 50 steps of 0.01.
                    // ShouldBeDespawned is only checked after all of them.
                    bee.Step(dt / SERVER_TICK_FREQUENCY_DECREASE, windSpeed);
                }
            }

            if (bee.ShouldBeDespawned)
            {
                // A bee is removed only together with its global count decrement, so the counter
                // stays equal to the sum of all hive lists.
                if (modSystem is not null)
                {
                    activeBees.RemoveAt(i);
                    modSystem.GlobalActiveBees--;
                }
            }
        }

        // Can start negative after a missed roll. Adding dt counts it back up toward the cooldown.
        TimeSinceLastSpawn += dt;

        if (api.Side is EnumAppSide.Server)
        {
            TrySpawnNewBee(beePopulation, nearbyPlantPositions);
        }
    }

    private void TrySpawnNewBee(int beePopulation, IEnumerable<Vector3> nearbyPlantPositions)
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

        // Low sun stops spawning, like real bees. Uses absolute sun altitude in degrees.
        var sunPosition = api.World.Calendar.GetSunPosition(
            new Vec3d(hivePosition.X, hivePosition.Y, hivePosition.Z),
            api.World.Calendar.TotalDays
        );
        // Treats sunPosition.Y as the sine of the altitude, e.g. 0.5 gives 30 degrees.
        var sunAltitudeDeg = MathF.Asin(sunPosition.Y) * 180f / MathF.PI;

        if (sunAltitudeDeg <= config.SunAltitudeMinDegrees)
        {
            return;
        }

        // Rain at or above the stop threshold keeps new bees from spawning, like real bees sheltering in bad weather.
        if (rainfall >= config.RainfallSpawnStopThreshold)
        {
            return;
        }

        var maxGlobalActiveBees = config.MaxGlobalBeeParticleGroups;

        if (modSystem is null)
        {
            return;
        }

        // All hives together are already at the global bee limit, so this hive waits.
        if (modSystem.GlobalActiveBees >= maxGlobalActiveBees)
        {
            return;
        }

        // A positive fixed count overrides population. Otherwise, e.g. 30 bees at 10 per particle
        // allows 3 at once.
        var targetConcurrentBees = config.BeehiveAlwaysSpawnNumberOfBees > 0
            ? config.BeehiveAlwaysSpawnNumberOfBees
            : beePopulation / config.BeesPerParticle;

        // This hive already has enough bees out.
        if (activeBees.Count >= targetConcurrentBees)
        {
            return;
        }

        // Sun factor 1 (low sun, slow spawning) -> 0 (high sun, fast spawning) between the altitude threshold and peak altitude.
        var sunFactor = 1.0f - (float)Math.Clamp(
            (sunAltitudeDeg - config.SunAltitudeMinDegrees) / config.SunAltitudeRangeDegrees,
            0.0,
            1.0
        );
        var sunAltitudeCooldownPenalty = sunFactor * config.MaxSunAltitudeCooldownPenalty;

        // Rainfall factor 0 (dry, fast spawning) -> 1 (wet up to the spawn stop threshold, slow spawning).
        var cooldownPenalty = (rainfall / config.RainfallSpawnStopThreshold) * config.MaxRainfallCooldownPenalty + sunAltitudeCooldownPenalty;

        var temperatureRange = config.MaxTemperatureParticleSpawn - config.MinTemperatureParticleSpawn;
        // 1 at or below the minimum temperature, 0 at or above the maximum. E.g. min 10, max 30,
        // temperature 25 gives 0.25.
        var temperatureChanceFactor = (float)Math.Clamp(
            (config.MaxTemperatureParticleSpawn - temperature) / temperatureRange,
            0.0,
            1.0
        );

        // All three independent rolls must pass. E.g. temperature factor 0.25 and sun factor 0.5
        // give 0.75 × 0.5 × 0.7 ≈ 26%.
        if (!(random.NextDouble() > temperatureChanceFactor
              && random.NextDouble() > sunFactor
              && random.NextDouble() > 0.3f))
        {
            // Waits longer after a missed roll because low temperature, low sun, or wet conditions slow down bee activity.
            var jitter = random.NextDouble() * 2.0;
            // A negative value makes the next attempt wait this long plus the full cooldown.
            TimeSinceLastSpawn = -(float)(random.NextDouble() * cooldownPenalty + jitter);
            return;
        }

        var spawnPosition = GetEntrancePosition();
        var initialDirection = GetFrontDirection();
        // Pre-generates the full bee path now so clients can replay it.
        var path = BeePathGeneration.GeneratePath(
            api.World.BlockAccessor,
            hivePosition,
            spawnPosition,
            initialDirection,
            nearbyPlantPositions
        );

        // A failed path leaves the timer untouched, so the next update tries again.
        if (path is null || path.Length is 0)
        {
            return;
        }

        // The server keeps and steps its own copy so the global and per-hive limits are enforced
        // here.
        activeBees.Add(new InternalBeeParticle(spawnPosition, initialDirection, path));
        modSystem.GlobalActiveBees++;
        TimeSinceLastSpawn = 0f;

        // Sends the bee packet
        if (api.Network.GetChannel(NETWORK_CHANNEL_NAME) is IServerNetworkChannel serverChannel)
        {
            var packet = new BeeSpawnPacket
            {
                HivePosition = hivePosition,
                Path = path.Select(x => BeePlannedPathPointContract.FromPoint(x)).ToArray(),
            };

            // Sent to every client. Each client routes it by HivePosition to the matching manager.
            serverChannel.BroadcastPacket(packet);
        }
    }

    public void HandleBeeParticleSpawn(BeeSpawnPacket packet)
    {
        // Ignores packets meant for another hive.
        if (hivePosition != packet.HivePosition)
        {
            return;
        }

        if (packet.Path is null)
        {
            modSystem?.Mod.Logger.Warning("Received packet with Path == null");
            return;
        }

        if (packet.Path.Length is 0)
        {
            modSystem?.Mod.Logger.Warning("Received packet with Path.Length == 0");
            return;
        }

        // The client starts the bee from its own entrance and facing, matching what the server
        // used when planning the path.
        activeBees.Add(new InternalBeeParticle(
            GetEntrancePosition(),
            GetFrontDirection(),
            packet.Path.Select(x => x.ToPoint()).ToArray()
        ));

        if (modSystem is not null)
        {
            modSystem.GlobalActiveBees++;
        }
    }

    public void Clear()
    {
        if (modSystem is null)
        {
            return;
        }

        // Subtracts before Clear, because the count is lost afterwards.
        modSystem.GlobalActiveBees -= activeBees.Count;
        modSystem.BeeSpawnPacketDistributor?.Unregister(hivePosition);
        activeBees.Clear();
    }

    // Returns the center entrance position of the beehive block model for its facing.
    private Vector3 GetEntrancePosition()
    {
        // Offsets within the hive block. An unknown facing falls back to north.
        return facing switch
        {
            "north" => new Vector3(0.5f, 0.2f, 0.9f),
            "east" => new Vector3(0.1f, 0.2f, 0.5f),
            "south" => new Vector3(0.5f, 0.2f, 0.1f),
            "west" => new Vector3(0.9f, 0.2f, 0.5f),
            _ => new Vector3(0.5f, 0.2f, 0.9f)
        };
    }

    // Returns the direction the bee should face when leaving the entrance, aligned with its exit path.
    // Signs follow this code's direction conventions (north +Z, east -X, south -Z, west +X).
    private Vector3 GetFrontDirection()
    {
        return facing switch
        {
            "north" => new Vector3(0, 0, 1),
            "east" => new Vector3(-1, 0, 0),
            "south" => new Vector3(0, 0, -1),
            "west" => new Vector3(1, 0, 0),
            _ => new Vector3(0, 0, 1)
        };
    }
}
