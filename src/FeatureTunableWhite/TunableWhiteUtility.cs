using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureTunableWhite
{
    public static class TunableWhiteUtility
    {
        /// <summary>
        /// Structure of a single reference point which has a color temperature value and corresponding x-axis and 
        /// y-axis values.
        /// </summary>
        private struct ReferencePoint
        {
            public int TcCode { get; set; }

            public double ChromaX { get; set; }

            public double ChromaY { get; set; }
        }

        /// <summary>
        /// Structure of a point in the output color temperature to duty cycle table.
        /// </summary>
        public struct DutyCycleTc
        {
            public int Point { get; set; }

            public byte DutyCycle { get; set; }

            public ushort DeciMirek { get; set; }
        }

        /// <summary>
        /// Reference data used to calculate x and y axis values of no lookup color temperatures.
        /// </summary>
        private static readonly Dictionary<int, ReferencePoint> _tcReferenceTable = new Dictionary<int, ReferencePoint>
        {
            { 103, new ReferencePoint { TcCode = 103, ChromaX = 0.184000, ChromaY = 0.112640 } },
            { 107, new ReferencePoint { TcCode = 107, ChromaX = 0.179176, ChromaY = 0.107691 } },
            { 108, new ReferencePoint { TcCode = 108, ChromaX = 0.177991, ChromaY = 0.106476 } },
            { 109, new ReferencePoint { TcCode = 109, ChromaX = 0.176683, ChromaY = 0.105135 } },
            { 110, new ReferencePoint { TcCode = 110, ChromaX = 0.175240, ChromaY = 0.103656 } },
            { 111, new ReferencePoint { TcCode = 111, ChromaX = 0.173645, ChromaY = 0.102024 } },
            { 112, new ReferencePoint { TcCode = 112, ChromaX = 0.171878, ChromaY = 0.100218 } },
            { 113, new ReferencePoint { TcCode = 113, ChromaX = 0.169919, ChromaY = 0.098220 } },
            { 114, new ReferencePoint { TcCode = 114, ChromaX = 0.167734, ChromaY = 0.096000 } },
            { 115, new ReferencePoint { TcCode = 115, ChromaX = 0.165299, ChromaY = 0.093528 } },
            { 116, new ReferencePoint { TcCode = 116, ChromaX = 0.162584, ChromaY = 0.090777 } },
            { 117, new ReferencePoint { TcCode = 117, ChromaX = 0.159554, ChromaY = 0.087719 } },
            { 118, new ReferencePoint { TcCode = 118, ChromaX = 0.156180, ChromaY = 0.084324 } },
            { 119, new ReferencePoint { TcCode = 119, ChromaX = 0.152422, ChromaY = 0.080566 } },
            { 120, new ReferencePoint { TcCode = 120, ChromaX = 0.148243, ChromaY = 0.076416 } },
            { 121, new ReferencePoint { TcCode = 121, ChromaX = 0.143607, ChromaY = 0.071845 } },
            { 122, new ReferencePoint { TcCode = 122, ChromaX = 0.138466, ChromaY = 0.066826 } },
            { 123, new ReferencePoint { TcCode = 123, ChromaX = 0.132784, ChromaY = 0.061339 } },
            { 124, new ReferencePoint { TcCode = 124, ChromaX = 0.126519, ChromaY = 0.055365 } },
            { 125, new ReferencePoint { TcCode = 125, ChromaX = 0.119637, ChromaY = 0.048891 } },
            { 104, new ReferencePoint { TcCode = 104, ChromaX = 0.181190, ChromaY = 0.110044 } }
        };

        /// <summary>
        /// Approximates the x value of the white point corresponding to the given tenths of a mirek.
        /// </summary>
        /// <param name="tc">The tenths of a mirek to approximate.</param>
        /// <returns>The x value corresponding to the given tenths of a mirek.</returns>
        public static double ApproximateX(int tc)
        {
            return ApproximateAccess(tc, p => p.ChromaX, (p1, p2) => new Tuple<double, double>(p1.ChromaX, p2.ChromaX));
        }

        /// <summary>
        /// Approximates the y value of the white point corresponding to the given tenths of a mirek.
        /// </summary>
        /// <param name="tc">The tenths of a mirek to approximate.</param>
        /// <returns>The y value corresponding to the given tenths of a mirek.</returns>
        public static double ApproximateY(int tc)
        {
            return ApproximateAccess(tc, p => p.ChromaY, (p1, p2) => new Tuple<double, double>(p1.ChromaY, p2.ChromaY));
        }

        /// <summary>
        /// Approximates a color temperature given (x, y) chromaticity coordinates of a point in the CIE 
        /// colorspace.
        /// </summary>
        /// <param name="x">The (x, y) chromaticity coordinates in the CIE 1931 colorspace.</param>
        /// <param name="y">The (x, y) chromaticity coordinates in the CIE 1931 colorspace.</param>
        /// <returns>The approximated color temperature.</returns>
        public static double ColorTemperatureApproximation(double x, double y)
        {
            // n is undefined when y equals 0.1858, which yields an infinity or NaN, and the later
            // cast to ushort then gives an unspecified value.
            double n = (x - 0.3320) / (0.1858 - y);

            // A cubic in n gives the approximated temperature. For example, n = 0 gives 5517.
            return 437.0 * Math.Pow(n, 3) + 3601.0 * Math.Pow(n, 2) + 6861.0 * n + 5517.0;
        }

        /// <summary>
        /// Calculates the lumens of a warm LED channel assuming device operates at max drive current.
        /// </summary>
        /// <param name="warmLedAoc">Warm LED AOC percentage*.</param>
        /// <param name="warmRatedLm">Warm LED rated lumens.</param>
        /// <param name="warmRatedCurrent">Warm LED rated current.</param>
        /// <returns>Warm LED lumens for max drive current</returns>
        public static double WarmLedLm(ushort warmLedAoc, ushort warmRatedLm, ushort warmRatedCurrent)
        {
            // The AOC percentage is multiplied as a whole number and is not divided by 100.
            return warmLedAoc * Efficacy(warmRatedLm, warmRatedCurrent);
        }

        /// <summary>
        /// Calculates the lumens of a cool LED channel assuming device operates at max drive current.
        /// </summary>
        /// <param name="coolLedAoc">Cool LED AOC percentage*.</param>
        /// <param name="coolRatedLm">LED rated lumens.</param>
        /// <param name="coolRatedCurrent">LED rated current.</param>
        /// <returns>Cool LED lumens for max drive current</returns>
        public static double CoolLedLm(ushort coolLedAoc, ushort coolRatedLm, ushort coolRatedCurrent)
        {
            return coolLedAoc * Efficacy(coolRatedLm, coolRatedCurrent);
        }

        /// <summary>
        /// Convert LED lumens to AOC percentage.
        /// </summary>
        /// <param name="warmLedLm">Lumens of the warm LED channel.</param>
        /// <param name="warmRatedLm">Rated lumens of the warm LED channel.</param>
        /// <param name="warmRatedCurrent">Rated current of the warm LED channel.</param>
        /// <returns>Warm LED AOC percentage*.</returns>
        public static double WarmLedAoc(ushort warmLedLm, ushort warmRatedLm, ushort warmRatedCurrent)
        {
            // Integer lumens are divided by a double, so the result keeps its fraction.
            return warmLedLm / Efficacy(warmRatedLm, warmRatedCurrent);
        }

        /// <summary>
        /// Get the minimum Cool LED AOC percentage, given the minimum for the driver, and the warm and cool LED efficacy
        /// values. It is true that the the min cool lumen is always defined by the minimum warmLedLm, which is the same
        /// as the driver min, however, this still does all the math in lumens instead of AOC so that we can change this
        /// equation easily in case there is ever a requirement to offset the min cool lumens.
        /// </summary>
        /// <param name="driverAocMin">The minimum AOC for the LED driver.</param>
        /// <param name="coolEfficacy">The cool LED rated efficacy.</param>
        /// <param name="warmEfficacy">The warm LED rated efficacy.</param>
        /// <returns>The minimum AOC percentage for the cool LED.</returns>
        public static ushort CoolAocMin(ushort driverAocMin, double coolEfficacy, double warmEfficacy)
        {
            // Scales by the efficacy ratio but never drops below the driver minimum. The cast
            // truncates, so 10 * 1.25 = 12.5 becomes 12.
            return (ushort)Math.Max((driverAocMin * (warmEfficacy / coolEfficacy)), driverAocMin);
        }

        /// <summary>
        /// Get the maximum cool LED AOC percentage, given the maximum for the driver, and the warm and cool LED efficacy 
        /// values.
        /// </summary>
        /// <param name="driverAocMax">The maximum AOC for the LED driver.</param>
        /// <param name="coolEfficacy">The cool LED rated efficacy.</param>
        /// <param name="warmEfficacy">The warm LED rated efficacy.</param>
        /// <returns>The maximum AOC percentage for the cool LED.</returns>
        public static ushort CoolAocMax(ushort driverAocMax, double coolEfficacy, double warmEfficacy)
        {
            // Never exceeds the driver maximum. Fractions are truncated toward zero.
            return (ushort)Math.Min((driverAocMax * (warmEfficacy / coolEfficacy)), driverAocMax);
        }

        /// <summary>
        /// Get the minimum warm LED AOC percentage, given the minimum for the driver, and the warm and cool LED efficacy
        /// values. For the reason above, it is true that the the min warm lumen is always defined by the minimum cool 
        /// lumen, this is a pass-through, since the cool min = the driver min in all products.
        /// </summary>
        /// <param name="driverAocMin">The minimum AOC for the LED driver.</param>
        /// <param name="coolEfficacy">The cool LED rated efficacy.</param>
        /// <param name="warmEfficacy">The warm LED rated efficacy.</param>
        /// <returns>The minimum AOC percentage for the warm LED.</returns>
        public static ushort WarmAocMin(ushort driverAocMin, double coolEfficacy, double warmEfficacy)
        {
            // Same rule as the cool minimum, but with the ratio inverted to coolEfficacy / warmEfficacy.
            return (ushort)Math.Max((driverAocMin * (coolEfficacy / warmEfficacy)), driverAocMin);
        }

        /// <summary>
        /// Get the maximum warm LED AOC percentage, given the maximum for the driver, and the warm and cool LED efficacy 
        /// values.
        /// </summary>
        /// <param name="driverAocMax">The maximum AOC for the LED driver.</param>
        /// <param name="coolEfficacy">The cool LED rated efficacy.</param>
        /// <param name="warmEfficacy">The warm LED rated efficacy.</param>
        /// <returns>The maximum AOC percentage for the warm LED.</returns>
        public static ushort WarmAocMax(ushort driverAocMax, double coolEfficacy, double warmEfficacy)
        {
            // Same rule as the cool maximum, but with the ratio inverted to coolEfficacy / warmEfficacy.
            return (ushort)Math.Min((driverAocMax * (coolEfficacy / warmEfficacy)), driverAocMax);
        }

        /// <summary>
        /// Calculates LED efficacy as a unitless value: lumens per maximum current.
        /// </summary>
        /// <param name="ratedLumen">LED rated lumens</param>
        /// <param name="ratedCurrent">LED rated current</param>
        public static double Efficacy(int ratedLumen, int ratedCurrent)
        {
            // The cast forces floating-point division. A rated current of zero gives infinity or
            // NaN rather than an exception.
            return (double)ratedLumen / ratedCurrent;
        }

        /// <summary>
        /// Interpolates a color temperature for the given duty cycle using approximation functions.
        /// </summary>
        /// <param name="dutyCycle">Input duty cycle.</param>
        /// <param name="coolX">The x-axis value in the CIE 1931 colorspace for the cool LED.</param>
        /// <param name="coolY">The y-axis value in the CIE 1931 colorspace for the cool LED.</param>
        /// <param name="warmX">The x-axis value in the CIE 1931 colorspace for the warm LED.</param>
        /// <param name="warmY">The y-axis value in the CIE 1931 colorspace for the warm LED.</param>
        /// <param name="coolEfficacy">The cool LED rated efficacy.</param>
        /// <param name="warmEfficacy">The warm LED rated efficacy.</param>
        /// <returns>Color temperature value as a 16 bit number.</returns>
        private static ushort InterpolationAlgorithm(double dutyCycle, double coolX, double coolY, double warmX,
    double warmY, double coolEfficacy, double warmEfficacy)
        {
            var warmDutyCycle = TunableWhiteDefaults.MAX_DUTY_CYCLE_VALUE - dutyCycle;
            // Mixes the two chromaticities weighted by the cool duty cycle and the warm remainder
            // scaled by warmEfficacy / coolEfficacy. At duty cycle 100 the result is coolX; at 0 it
            // is warmX, provided warmEfficacy is not zero.
            double tempX = dutyCycle / (dutyCycle + warmDutyCycle * (warmEfficacy / coolEfficacy)) * coolX
                + warmDutyCycle * (warmEfficacy / coolEfficacy) / (dutyCycle + warmDutyCycle * (warmEfficacy / coolEfficacy)) * warmX;
            double tempY = dutyCycle / (dutyCycle + warmDutyCycle * (warmEfficacy / coolEfficacy)) * coolY
                + warmDutyCycle * (warmEfficacy / coolEfficacy) / (dutyCycle + warmDutyCycle * (warmEfficacy / coolEfficacy)) * warmY;

            // NaN arises when both weights are zero, for example at duty cycle 0 with warmEfficacy
            // equal to 0, or when an efficacy is itself NaN from a zero rated lumen over a zero
            // rated current. A fixed table value is returned in that case instead of passing NaN on.
            if (double.IsNaN(tempX) || double.IsNaN(tempY))
            {
                return (ushort)ConstantTable.GetInt(5);
            }

            var approximatedCct = ColorTemperatureApproximation(tempX, tempY);
            var mirek = ConstantTable.GetDouble(9) / approximatedCct;
            return (ushort)Math.Round(ConstantTable.GetDouble(10) * mirek);
        }

        /// <summary>
        /// Calculates reasonable defaults for the cool and warm LED values.
        /// </summary>
        /// <param name="viewModel">The view model containing the information required to calculate default values.</param>
        /// <param name="coolX">The x-axis value in the CIE 1931 colorspace for the cool LED.</param>
        /// <param name="coolY">The y-axis value in the CIE 1931 colorspace for the cool LED.</param>
        /// <param name="warmX">The x-axis value in the CIE 1931 colorspace for the warm LED.</param>
        /// <param name="warmY">The y-axis value in the CIE 1931 colorspace for the warm LED.</param>
        private static void CalculateDefaultXAndYAxes(TunableWhiteViewModelData viewModel, out double coolX, 
            out double coolY, out double warmX, out double warmY)
        {
            switch (viewModel.ConfigurationMethod.Value)
            {
                case TunableWhiteDefaults.CONFIGURATION_BY_XY:
                    // Stored coordinates are scaled integers. Dividing by XYMultiplyFactor gives
                    // the CIE value, and the cast to double prevents integer division.
                    coolX = (double)viewModel.CoolX.Value / viewModel.XYMultiplyFactor;
                    coolY = (double)viewModel.CoolY.Value / viewModel.XYMultiplyFactor;
                    warmX = (double)viewModel.WarmX.Value / viewModel.XYMultiplyFactor;
                    warmY = (double)viewModel.WarmY.Value / viewModel.XYMultiplyFactor;
                    break;
                default:
                    // Any method other than 0 or this table value is rejected before reference
                    // lookups are made.
                    if (viewModel.ConfigurationMethod.Value != ConstantTable.GetInt(4))
                    {
                        throw new ArgumentException(Strings.InvalidConfigurationMethod);
                    }

                    // Coolest and warmest temperatures must lie within the reference key range, or
                    // ApproximateX and ApproximateY throw.
                    coolX = ApproximateX(viewModel.TcPhysicalCoolest.Value);
                    coolY = ApproximateY(viewModel.TcPhysicalCoolest.Value);
                    warmX = ApproximateX(viewModel.TcPhysicalWarmest.Value);
                    warmY = ApproximateY(viewModel.TcPhysicalWarmest.Value);
                    break;
            }
        }

        /// <summary>
        /// Accesses a value in the reference table using the given tenths of a mirek and expected access. If the given 
        /// tenths of a mirek is not contained in the reference table, it will be approximated using the given 
        /// approximation access.
        /// </summary>
        /// <param name="tc">The tenths of a mirek to access.</param>
        /// <param name="onPointAccess">The expected access if the tenths of a mirek is contained in the reference 
        /// table.</param>
        /// <param name="calculateAccess">The approximation access if the tenths of a mirek is not contained in the 
        /// reference table.</param>
        /// <returns>The value given by the given point accessor.</returns>
        private static double ApproximateAccess(int tc, Func<ReferencePoint, double> onPointAccess,
            Func<ReferencePoint, ReferencePoint, Tuple<double, double>> calculateAccess)
        {
            // Keys present in the table are returned exactly, with no interpolation.
            if (_tcReferenceTable.ContainsKey(tc))
            {
                return onPointAccess(_tcReferenceTable[tc]);
            }

            var references = GetApproxReferences(tc);
            var lower = calculateAccess(references.Item1, references.Item2).Item1;
            var upper = calculateAccess(references.Item1, references.Item2).Item2;
            var higherKey = references.Item2.TcCode;
            var lowerKey = references.Item1.TcCode;

            // Straight-line interpolation between the two bracketing reference points. Example:
            // for tc 105 bracketed by 104 and 107, x = 0.181190 + (0.179176 - 0.181190) / 3 * 1 =
            // 0.180519.
            return (upper - lower) / (higherKey - lowerKey) * (tc - lowerKey) + lower;
        }

        /// <summary>
        /// Retrieves the nearest upper and lower reference points using the given tenths of a mirek based on the 
        /// reference table.
        /// </summary>
        /// <param name="tc">The tenths of a mirek to retrieve the nearest reference points with respect to.</param>
        /// <returns>A tuple with the nearest lower point, and nearest higher point.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if the given tenths of a mirek is not contained in the proper
        /// bounds of the reference table.
        /// </exception>
        private static Tuple<ReferencePoint, ReferencePoint> GetApproxReferences(int tc)
        {
            // Values outside the smallest and largest keys cannot be bracketed, so they are
            // rejected before any pairing is attempted.
            if (tc < _tcReferenceTable.Keys.Min() || tc > _tcReferenceTable.Keys.Max())
            {
                throw new ArgumentOutOfRangeException(Strings.ApproximateOutOfRange, tc,
                    string.Format(Strings.LocalizedText11, _tcReferenceTable.Keys.Min(), _tcReferenceTable.Keys.Max()));
            }

            var referenceList = _tcReferenceTable.Values.OrderBy(x => x.TcCode).ToList();
            // Pairs each entry with the next entry in key order, so the bracketing pair is the
            // nearest lower and higher key. Only a pair that strictly encloses tc qualifies; if
            // none does, First throws InvalidOperationException.
            var referenceRange =
                referenceList.GetRange(0, referenceList.Count - 1)
                    .Select((x, i) => new Range<int, int>(x.TcCode, referenceList[i + 1].TcCode))
                    .Where(x => x.Min < tc && tc < x.Max)
                    .First();

            var lowerReference = _tcReferenceTable[referenceRange.Min];
            var higherReference = _tcReferenceTable[referenceRange.Max];

            return Tuple.Create(lowerReference, higherReference);
        }

        /// <summary>
        /// Calculates the output color temperature to duty cycle table used to pass duty cycle and approximated
        /// color temperature data to the device end.
        /// </summary>
        /// <param name="viewModel">Tunable white out of box feature configuration properties.</param>
        /// <returns>The output color temperature to duty cycle table.</returns>
        public static List<DutyCycleTc> CalculateDutyCycleTcTable(TunableWhiteViewModelData viewModel)
        {
            var dutyCycleTcTable = new List<DutyCycleTc>(ConstantTable.GetInt(27));

            double coolX;
            double coolY;
            double warmX;
            double warmY;

            CalculateDefaultXAndYAxes(viewModel, out coolX, out coolY, out warmX, out warmY);

            double coolEfficacy = Efficacy(viewModel.CoolRatedLm.Value, viewModel.CoolRatedCurrent.Value);
            double warmEfficacy = Efficacy(viewModel.WarmRatedLm.Value, viewModel.WarmRatedCurrent.Value);

            // The loop and the list capacity share the same table value, so the list never needs
            // to grow.
            for (int i = 0; i < ConstantTable.GetInt(27); i += ConstantTable.GetInt(4))
            {
                var dutyCycleTc = new DutyCycleTc();
                dutyCycleTc.Point = i + ConstantTable.GetInt(4);
                // Duty cycle falls by a fixed step per point. The byte cast wraps silently if the
                // value leaves 0 to 255.
                dutyCycleTc.DutyCycle = (byte)(ConstantTable.GetInt(6) - i * ConstantTable.GetInt(11));
                dutyCycleTc.DeciMirek = InterpolationAlgorithm(dutyCycleTc.DutyCycle, coolX, coolY, warmX, warmY, coolEfficacy, warmEfficacy);
                dutyCycleTcTable.Add(dutyCycleTc);
            }

            return dutyCycleTcTable;
        }
    }
}
