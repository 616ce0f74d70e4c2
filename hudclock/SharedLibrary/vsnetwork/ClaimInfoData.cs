/*
 * A protobuf message that carries a block position and the name of whoever claims it. Every public
 * property is serialized.
 */
using ProtoBuf;
using Vintagestory.API.MathTools;

namespace SharedLibrary.vsnetwork
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ClaimInfoData  // [PROTO]  PROTOCOL CLASS
    {
        public BlockPos RequesteBlockPos { get; set; }
        public string ClaimedBy { get; set; } = "";
    }
}
