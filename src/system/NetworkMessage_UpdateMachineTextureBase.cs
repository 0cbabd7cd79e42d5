/*
 * Protobuf message that carries one integer to the base-texture handler.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessage_UpdateMachineTextureBase
    {
        public int value;
    }
}
