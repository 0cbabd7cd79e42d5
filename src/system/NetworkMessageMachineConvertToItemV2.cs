/*
 * Protobuf message with no fields; receiving this type triggers its handler.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessageMachineConvertToItemV2
    {
    }
}
