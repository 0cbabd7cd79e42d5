/*
 * Protobuf message carrying a single flag that asks to toggle autorun.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessageMachineAutorun
    {
        public bool toggleautorun;
    }
}
