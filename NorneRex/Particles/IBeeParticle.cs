using System.Numerics;

namespace NorneRex.Particles;

// What BeeVisualParticleRenderer draws of a flying bee. NorneRex's InternalBeeParticle and the bees of other
// mods that fly with NorneRex's classes (roamingbees) implement it.
public interface IBeeParticle
{
    Vector3 Position { get; }
    Vector3 Velocity { get; }
    Vector3 AccelerationDirection { get; }
    /// <summary>
    /// True and false alternate to choose the wing frame. InternalBeeParticle flips it every 1/16
    /// second of stepped time.
    /// </summary>
    bool GetWingPhase();
}

// What BeeSpawnPacketDistributor hands a bee spawn packet to: the hive (or the block of another mod) at the packet's position.
public interface IBeeSpawnPacketReceiver
{
    void HandleBeeParticleSpawn(BeeSpawnPacket packet);
}
