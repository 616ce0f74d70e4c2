/*
 * Routes each incoming bee spawn packet to the receiver registered for the hive position named in
 * the packet. Packets are dropped while ReceiveParticles returns false.
 */
using System.Collections.Generic;
using System.Numerics;
using Vintagestory.API.MathTools;

namespace NorneRex.Particles;

class BeeSpawnPacketDistributor
{
    /// <summary>
    /// Keyed by the hive's block coordinates converted to a Vector3, built the same way in every
    /// method so the keys match.
    /// </summary>
    Dictionary<Vector3, IBeeSpawnPacketReceiver> Clients { get; } = new Dictionary<Vector3, IBeeSpawnPacketReceiver>();

    // Whether packets are handed on: NorneRex's config by default; another mod's distributor passes its own
    public Func<bool> ReceiveParticles { get; init; } = () => Config.Instance.ReceiveParticles;

    public void Register(BlockPos position, IBeeSpawnPacketReceiver manager)
    {
        // TryAdd keeps the first receiver for a position; a second registration there is ignored
        // until Unregister removes the entry.
        Clients.TryAdd(new Vector3(position.X, position.Y, position.Z), manager);
    }

    public void Unregister(BlockPos position)
    {
        Clients.Remove(new Vector3(position.X, position.Y, position.Z));
    }

    public void HandleBeeParticleSpawn(BeeSpawnPacket packet)
    {
        if (!ReceiveParticles())
        {
            return;
        }
        // Packets for a hive with no registered receiver are silently dropped.
        if (Clients.TryGetValue(new Vector3(packet.HivePosition.X, packet.HivePosition.Y, packet.HivePosition.Z), out var client))
        {
            client.HandleBeeParticleSpawn(packet);
        }
    }

    public void Clear()
    {
        Clients.Clear();
    }
}
