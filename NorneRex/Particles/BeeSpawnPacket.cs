/*
 * Network message pairing a hive's block position with its planned bee path in serializable form.
 */
using ProtoBuf;
using Vintagestory.API.MathTools;

namespace NorneRex.Particles;

[ProtoContract]
public record struct BeeSpawnPacket
{
    [ProtoMember(1)]
    public BlockPos HivePosition;
    [ProtoMember(2)]
    public BeePlannedPathPointContract[] Path;
}
