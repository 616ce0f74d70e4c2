using System.Collections.Generic;
using System.Numerics;
using Vintagestory.API.MathTools;

namespace NorneRex.Particles;

class BeeSpawnPacketDistributor
{
    Dictionary<Vector3, HiveParticlesManager> Clients { get; } = new Dictionary<Vector3, HiveParticlesManager>();

    public void Register(BlockPos position, HiveParticlesManager manager)
    {
        Clients.TryAdd(new Vector3(position.X, position.Y, position.Z), manager);
    }

    public void Unregister(BlockPos position)
    {
        Clients.Remove(new Vector3(position.X, position.Y, position.Z));
    }

    public void HandleBeeParticleSpawn(BeeSpawnPacket packet)
    {
        if (!Config.Instance.ReceiveParticles)
        {
            return;
        }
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
