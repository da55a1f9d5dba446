// Stand-in for the host's CommLayer and CommLayerInterface libraries: what a feature script
// needs to send memory-bank requests to a node and get its reply.
using NetworkLayout;

namespace CommLayer
{
    public interface ICommunicationManager
    {
        /// <summary>
        /// The bytes from startAddress on, or null when the node gives no reply.
        /// </summary>
        CommLayerInterface.CommunicationMessage ReadMemoryBank(NetworkNode node, ushort bank, int length, int startAddress);

        /// <summary>
        /// True when the node takes the command, false when it refuses it, null when it gives
        /// no reply; the same for the two below.
        /// </summary>
        bool? UnlockMemoryBank(NetworkNode node, ushort bank);

        bool? WriteMemoryBank(NetworkNode node, ushort bank, int length, byte[] values);

        bool? LockMemoryBank(NetworkNode node, ushort bank);
    }
}

namespace CommLayerInterface
{
    public class CommunicationMessage
    {
        public CommunicationMessage(byte[] data)
        {
            this.Data = data;
        }

        public byte[] Data { get; }
    }
}
