/*
 * Holds a path point in two forms: a System.Numerics one used for planning, and a protobuf
 * contract using Vec3f for the network. ToPoint and FromPoint copy the components one to one
 * between them.
 */
using System.Numerics;
using ProtoBuf;
using Vintagestory.API.MathTools;

namespace NorneRex.Particles;

public readonly record struct BeePlannedPathPoint(Vector3 Position, bool IsIntermediate, bool IsSlowdown);

/// <summary>
/// Field tags 1 to 3 define the wire layout; renumbering them changes the serialized format.
/// </summary>
[ProtoContract]
public record struct BeePlannedPathPointContract(Vec3f Position, bool IsIntermediate, bool IsSlowdown)
{
    [ProtoMember(1)]
    public Vec3f Position = Position;
    [ProtoMember(2)]
    public bool IsIntermediate = IsIntermediate;
    [ProtoMember(3)]
    public bool IsSlowdown = IsSlowdown;

    public readonly BeePlannedPathPoint ToPoint()
    {
        return new BeePlannedPathPoint(new Vector3(Position.X, Position.Y, Position.Z), IsIntermediate, IsSlowdown);
    }

    public static BeePlannedPathPointContract FromPoint(BeePlannedPathPoint p)
    {
        return new BeePlannedPathPointContract(new Vec3f(p.Position.X, p.Position.Y, p.Position.Z), p.IsIntermediate, p.IsSlowdown);
    }
}
