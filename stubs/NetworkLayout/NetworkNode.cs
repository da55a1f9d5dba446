// Stand-in for the host's NetworkLayout library: a driver's address on the bus.
namespace NetworkLayout
{
    public class NetworkNode
    {
        public NetworkNode(int address)
        {
            this.Address = address;
        }

        public int Address { get; }

        public override string ToString()
        {
            return "node " + this.Address;
        }
    }
}
