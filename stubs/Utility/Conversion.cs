// Stand-in for the host's Utility library: byte and bit helpers.
namespace Utility
{
    public static class Conversion
    {
        // -------------------------------------------------------------------------
        public static ushort ToUShort(byte lsb, byte msb)
        {
            return (ushort)(msb << 8 | lsb);
        }

        // -------------------------------------------------------------------------
        public static short ToShort(byte lsb, byte msb)
        {
            return (short)(msb << 8 | lsb);
        }

        // -------------------------------------------------------------------------
        /// <summary>
        /// Most significant byte first.
        /// </summary>
        public static byte[] ToBigEndianByteArray(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        // -------------------------------------------------------------------------
        public static byte[] ToBigEndianByteArray(short value)
        {
            return ToBigEndianByteArray((ushort)value);
        }
    }

    public static class Calculation
    {
        // -------------------------------------------------------------------------
        public static bool IsBitSet(int bit, byte value)
        {
            return (value >> bit & 1) == 1;
        }
    }
}

namespace Utility.Types
{
    public enum ReadWriteStatus
    {
        Read,
        Write
    }
}
