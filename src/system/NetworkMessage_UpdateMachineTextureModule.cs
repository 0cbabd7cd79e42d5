/*
 * Protobuf message that carries one integer to the module-texture handler.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessage_UpdateMachineTextureModule
    {
        public int value;
    }
}
