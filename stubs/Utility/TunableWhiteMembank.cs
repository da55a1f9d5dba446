// Stand-in for the host's Utility library: where the tunable-white settings lie in the
// driver's memory banks. Bank 0 holds the 97-byte buffer that the data handler writes, bank 1
// the big-endian TcOffset. Every offset is where the data handler puts that byte.
namespace Utility.EEPROM.TunableWhite
{
    public static class TunableWhiteMembankConstants
    {
        public const ushort TwMemBank0 = 0;
        public const int TwMemBank0Length = 97;
        public const int TwMemBank0StartAddress = 0;

        public const ushort TwMemBank1 = 1;
        public const int TwMemBank1Length = 2;
        public const int TwMemBank1StartAddress = 0;
    }

    public static class TunableWhiteMembankOffsets
    {
        // Bank 0.
        public const int TwConfigurationMethod = 0;
        public const int CoolXMsb = 1;
        public const int CoolXLsb = 2;
        public const int CoolYMsb = 3;
        public const int CoolYLsb = 4;
        public const int TCPhysicalCoolestMsb = 5;
        public const int TCPhysicalCoolestLsb = 6;
        public const int CoolRatedLmMsb = 7;
        public const int CoolRatedLmLsb = 8;
        public const int CoolRatedCurrentMsb = 9;
        public const int CoolRatedCurrentLsb = 10;
        public const int WarmXMsb = 11;
        public const int WarmXLsb = 12;
        public const int WarmYMsb = 13;
        public const int WarmYLsb = 14;
        public const int TCPhysicalWarmestMsb = 15;
        public const int TCPhysicalWarmestLsb = 16;
        public const int WarmRatedLmMsb = 17;
        public const int WarmRatedLmLsb = 18;
        public const int WarmRatedCurrentMsb = 19;
        public const int WarmRatedCurrentLsb = 20;
        public const int LightOutputOverTc = 21;
        public const int PowerOnTcMsb = 22;
        public const int PowerOnTcLsb = 23;
        public const int CoolAocMsb = 24;
        public const int CoolAocLsb = 25;
        public const int WarmAocMsb = 26;
        public const int WarmAocLsb = 27;
        // 21 points of three bytes: duty cycle, mirek MSB, mirek LSB.
        public const int DutyCyclesStart = 28;
        public const int TcCoolestMsb = 91;
        public const int TcCoolestLsb = 92;
        public const int TcWarmestMsb = 93;
        public const int TcWarmestLsb = 94;
        public const int SystemFailureTcMsb = 95;
        public const int SystemFailureTcLsb = 96;

        // Bank 1.
        public const int TcOffsetMsb = 0;
        public const int TcOffsetLsb = 1;
    }
}
