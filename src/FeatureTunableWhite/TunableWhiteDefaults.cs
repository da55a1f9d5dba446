/*
 * Holds the integer codes for the configuration method and the light-output option, a duty-cycle
 * count, and lower and upper bounds for colour temperature, XY, duty-cycle and decimirek values.
 * It also supplies code-to-text tables for the two choices, which the validator uses when it
 * builds error messages.
 */
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using System.Collections.Generic;
using Utility;

namespace FeatureTunableWhite
{
    public static class TunableWhiteDefaults
    {
        /// <summary>
        /// Codes stored in ConfigurationMethod; the validator picks which range checks to run by
        /// comparing against these two values.
        /// </summary>
        public const int CONFIGURATION_BY_XY = 0;
        public const int CONFIGURATION_BY_TC = 1;

        public const int LIGHT_OUTPUT_CONSTANT = 0;
        public const int LIGHT_OUTPUT_FLEXIBLE = 1;

        public const int NUM_DUTY_CYCLES = 21;

        public const int MIN_TC_VALUE = 2116;
        public const int MAX_TC_VALUE = 7042;
        public const int MIN_XY_VALUE = 1000;
        public const int MAX_XY_VALUE = 10000;
        public const int MIN_DUTY_CYCLE_VALUE = 0;
        public const int MAX_DUTY_CYCLE_VALUE = 100;
        public const int MIN_DECIMIREK_VALUE = 1000;
        public const int MAX_DECIMIREK_VALUE = 10000;

        /// <summary>
        /// Builds a new dictionary on every get, so a caller can change the one it receives without
        /// affecting later reads; its keys are the configuration codes above.
        /// </summary>
        public static Dictionary<int, string> ConfigurationMethodList
        {
            get
            {
                return new Dictionary<int, string>
                { 
                    { TunableWhiteDefaults.CONFIGURATION_BY_XY, Strings.ConfigureByCieXyMethodDescription},
                    { TunableWhiteDefaults.CONFIGURATION_BY_TC, Strings.ConfigureByTcMethodDescription }
                };
            }
        }

        /// <summary>
        /// Also rebuilt on each get; the validator indexes it with the selected option to put that
        /// option's description into its error message.
        /// </summary>
        public static Dictionary<int, string> LightOutputOverTcList
        {
            get
            {
                return new Dictionary<int, string>
                { 
                    { TunableWhiteDefaults.LIGHT_OUTPUT_CONSTANT, Strings.LightOutputOverTcConstantDescription},
                    { TunableWhiteDefaults.LIGHT_OUTPUT_FLEXIBLE, Strings.LightOutputOverTcFlexibleDescription }
                };
            }
        }
    }
}
