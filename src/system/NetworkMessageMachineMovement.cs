/*
 * Protobuf message holding six movement input flags. Protobuf-net assigns tags to public fields
 * alphabetically, so renaming one shifts the wire format.
 */
using ProtoBuf;

namespace pelvirio.src.system
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessageMachineMovement
    {
        public bool inputforward;
        public bool inputbackward;
        public bool inputturnleft;
        public bool inputturnright;
        public bool inputmoveup;
        public bool inputmovedown;
    }
}
