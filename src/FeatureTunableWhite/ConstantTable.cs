using System;

namespace FeatureTunableWhite
{
    /// <summary>
    /// The numbers that the feature's code looks up by index: limits, defaults, byte offsets of
    /// the bank 0 buffer and indices of the duty-cycle points.
    /// </summary>
    internal static class ConstantTable
    {
        #region >> Methods
        // -------------------------------------------------------------------------
        internal static int GetInt(int index)
        {
            // Consecutive byte offsets 3..96 of the bank 0 buffer and point indices 3..20.
            if (index >= 9 && index <= 102)
            {
                return index - 6;
            }

            switch (index)
            {
                case 0: return 0;
                case 3: return 2;
                case 4: return 1;
                case 5: return 1000;                // minimum deci-mirek and Tc
                case 6: return 100;                 // maximum duty cycle
                case 7: return 10000;               // x/y scale, maximum deci-mirek and Tc
                case 8: return 97;                  // length of the bank 0 buffer
                case 103: return 103;               // lowest key of the Tc reference table
                case 104: return 125;               // highest key of the Tc reference table
                case 126: return 10000;             // maximum x
                case 127: return 0;                 // minimum and default x and y
                case 128: return 10000;             // maximum y
                case 129: return 10000;             // maximum physical Tc
                case 130: return 6500;              // default Tc and maximum AOC
                case 131: return ushort.MaxValue;   // maximum rated lumen
                case 132: return 100;               // minimum and default AOC
                case 133: return 1000;              // maximum Tc offset
                case 134: return -1000;             // minimum Tc offset
                default: throw new ArgumentOutOfRangeException(nameof(index), index, null);
            }
        }

        // -------------------------------------------------------------------------
        internal static double GetDouble(int index)
        {
            switch (index)
            {
                case 9: return 1000000.0;           // mirek = 10^6 / K
                case 10: return 10.0;               // deci-mirek per mirek
                case 53: return 10000.0;            // x/y scale
                default: throw new ArgumentOutOfRangeException(nameof(index), index, null);
            }
        }
        #endregion
    }
}
