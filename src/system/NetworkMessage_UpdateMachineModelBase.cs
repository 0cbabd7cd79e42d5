/*
 * Protobuf message that carries one integer to the base-model handler.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessage_UpdateMachineModelBase
    {
        public int value;
    }
}
