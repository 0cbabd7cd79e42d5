/*
 * Protobuf message carrying a single flag that asks to toggle power.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessageMachinePower
    {
        public bool togglepower;
    }
}
