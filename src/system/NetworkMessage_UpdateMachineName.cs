/*
 * Protobuf message that carries one string, the name, to its handler.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessage_UpdateMachineName
    {
        public string name;
    }
}
