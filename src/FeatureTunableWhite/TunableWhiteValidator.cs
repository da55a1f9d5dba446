/*
 * Checks a tunable-white view model and records problems on the model's own parameters instead of
 * throwing: each failed rule sets a parameter's Status to Error and fills its StatusMessage. Only
 * a null or wrongly typed model raises ArgumentException. ValidateViewModel runs three rule groups
 * in a fixed order: physical colour-temperature range, light-output option support, then
 * colour-temperature limits. No step here sets a Status back from Error, and when two rules hit
 * the same parameter, the later message replaces the earlier one.
 */
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using System;
using Utility;

namespace FeatureTunableWhite
{
    internal static class TunableWhiteValidator
    {
        /// <summary>
        /// Entry point for full validation; the as-cast accepts any FeatureViewModel and rejects,
        /// with ArgumentException, only one that is not a TunableWhiteViewModelData.
        /// </summary>
        internal static void ValidateViewModel(FeatureViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
            }

            TunableWhiteViewModelData tunableWhiteViewModelData = viewModel as TunableWhiteViewModelData;
            if (tunableWhiteViewModelData == null)
            {
                throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, "TunableWhiteViewModelData"));
            }

            TunableWhiteValidator.ValidatePhysicalTcRange(tunableWhiteViewModelData);
            TunableWhiteValidator.ValidateLightOutputOverTc(tunableWhiteViewModelData);
            TunableWhiteValidator.ValidateTcLimits(tunableWhiteViewModelData);
        }

        /// <summary>
        /// Repeats the null and type checks, then hands over to ValidateViewModel, which performs
        /// both checks again before running the rules.
        /// </summary>
        internal static void ValidateTunableWhiteViewModel(FeatureViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
            }

            TunableWhiteViewModelData tunableWhiteViewModelData = viewModel as TunableWhiteViewModelData;
            if (tunableWhiteViewModelData == null)
            {
                throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, "TunableWhiteViewModelData"));
            }

            TunableWhiteValidator.ValidateViewModel(tunableWhiteViewModelData);
        }

        /// <summary>
        /// Compares the physical warmest and coolest temperatures, then applies bounds that depend
        /// on the mode. Equal values fail here because the test is &gt;=, unlike in
        /// ValidateTcLimits. Example in TC mode: warmest 2000 and coolest 1900 give both fields
        /// LocalizedText29; then 2000 &lt; 2116 overwrites the warmest message with LocalizedText23
        /// formatted with 2116, while the coolest keeps LocalizedText29.
        /// </summary>
        private static void ValidatePhysicalTcRange(TunableWhiteViewModelData viewModel)
        {
            var coolTcValue = viewModel.TcPhysicalCoolest.Value;
            var warmTcValue = viewModel.TcPhysicalWarmest.Value;

            if (warmTcValue >= coolTcValue)
            {
                viewModel.TcPhysicalWarmest.StatusMessage = Strings.LocalizedText29;
                viewModel.TcPhysicalCoolest.StatusMessage = Strings.LocalizedText29;

                viewModel.TcPhysicalWarmest.Status = ParameterStatus.Error;
                viewModel.TcPhysicalCoolest.Status = ParameterStatus.Error;
            }

            // A ConfigurationMethod other than the two codes skips every bound check below; in TC
            // mode only the lower bound is checked on warmest and only the upper bound on coolest.
            if (viewModel.ConfigurationMethod.Value == TunableWhiteDefaults.CONFIGURATION_BY_TC)
            {
                if (viewModel.TcPhysicalWarmest.Value < TunableWhiteDefaults.MIN_TC_VALUE)
                {
                    viewModel.TcPhysicalWarmest.StatusMessage = String.Format(Strings.LocalizedText23, TunableWhiteDefaults.MIN_TC_VALUE);
                    viewModel.TcPhysicalWarmest.Status = ParameterStatus.Error;
                }

                if (viewModel.TcPhysicalCoolest.Value > TunableWhiteDefaults.MAX_TC_VALUE)
                {
                    viewModel.TcPhysicalCoolest.StatusMessage = String.Format(Strings.LocalizedText22, TunableWhiteDefaults.MAX_TC_VALUE);
                    viewModel.TcPhysicalCoolest.Status = ParameterStatus.Error;
                }
            }
            else if (viewModel.ConfigurationMethod.Value == TunableWhiteDefaults.CONFIGURATION_BY_XY) // By XY
            {
                // In XY mode the warm and cool colour-point coordinates are compared with the XY
                // limits, each on its own field.
                if (viewModel.WarmX.Value < TunableWhiteDefaults.MIN_XY_VALUE)
                {
                    viewModel.WarmX.StatusMessage = String.Format(Strings.LocalizedText02, TunableWhiteDefaults.MIN_XY_VALUE);
                    viewModel.WarmX.Status = ParameterStatus.Error;
                }

                if (viewModel.WarmY.Value < TunableWhiteDefaults.MIN_XY_VALUE)
                {
                    viewModel.WarmY.StatusMessage = String.Format(Strings.LocalizedText02, TunableWhiteDefaults.MIN_XY_VALUE);
                    viewModel.WarmY.Status = ParameterStatus.Error;
                }

                if (viewModel.CoolX.Value > TunableWhiteDefaults.MAX_XY_VALUE)
                {
                    viewModel.CoolX.StatusMessage = String.Format(Strings.LocalizedText01, TunableWhiteDefaults.MAX_XY_VALUE);
                    viewModel.CoolX.Status = ParameterStatus.Error;
                }

                if (viewModel.CoolY.Value > TunableWhiteDefaults.MAX_XY_VALUE)
                {
                    viewModel.CoolY.StatusMessage = String.Format(Strings.LocalizedText01, TunableWhiteDefaults.MAX_XY_VALUE);
                    viewModel.CoolY.Status = ParameterStatus.Error;
                }
            }
        }



        // Error if the selected LightOutputOverTc option is not supported
        private static void ValidateLightOutputOverTc(TunableWhiteViewModelData viewModel)
        {
            // Marks LightOutputOverTc as an error when Calculation.IsBitSet returns false for the
            // selected value against CctLightOutputControlOptions. The message looks the value up
            // in LightOutputOverTcList, whose only keys are 0 and 1, so any other value reaching
            // this branch makes the indexer throw KeyNotFoundException.
            if (Calculation.IsBitSet((int)viewModel.LightOutputOverTc.Value, viewModel.CctLightOutputControlOptions) == false)// bit value is a 0
            {
                viewModel.LightOutputOverTc.Status = ParameterStatus.Error;
                viewModel.LightOutputOverTc.StatusMessage = String.Format(Strings.LocalizedText25, TunableWhiteDefaults.LightOutputOverTcList[viewModel.LightOutputOverTc.Value]) ;
            }                        
        }


        #region Tc Limit Constraints
        /// <summary>
        /// Checks the user limits: warmest against coolest, then PowerOnTc and SystemFailureTc
        /// against both. Equal warmest and coolest pass because the test is strict. Each bound is
        /// tested on its own, so when warmest exceeds coolest a value can fail both, and the
        /// upper-bound message wins. With warmest 5000, coolest 3000 and PowerOnTc 4000, PowerOnTc
        /// first gets LocalizedText23 with 5000, then LocalizedText22 with 3000.
        /// </summary>
        private static void ValidateTcLimits(TunableWhiteViewModelData viewModel)
        {
            // Read once into locals for the first comparison and its messages; the checks further
            // down read TcWarmest.Value and TcCoolest.Value again directly.
            ushort WarmestTc = viewModel.TcWarmest.Value;
            ushort CoolestTc = viewModel.TcCoolest.Value;

            // The coolest TC value must be higher than the warmest TC value
            if (WarmestTc > CoolestTc)
            {
                viewModel.TcCoolest.Status = ParameterStatus.Error;
                // Each message names the other field's value as the bound, as for PowerOnTc below.
                viewModel.TcCoolest.StatusMessage = String.Format(Strings.LocalizedText23, WarmestTc);

                viewModel.TcWarmest.Status = ParameterStatus.Error;
                viewModel.TcWarmest.StatusMessage = String.Format(Strings.LocalizedText22, CoolestTc);
            }

            // The power on Tc value must lie between the warmest and the coolest value
            if (viewModel.PowerOnTc.Value < viewModel.TcWarmest.Value)
            {
                viewModel.PowerOnTc.Status = ParameterStatus.Error;
                viewModel.PowerOnTc.StatusMessage = String.Format(Strings.LocalizedText23, viewModel.TcWarmest.Value);
            }

            if (viewModel.PowerOnTc.Value > viewModel.TcCoolest.Value)
            {
                viewModel.PowerOnTc.Status = ParameterStatus.Error;
                viewModel.PowerOnTc.StatusMessage = String.Format(Strings.LocalizedText22, viewModel.TcCoolest.Value);
            }

            // The Fail Safe Tc value must lie between the warmest and the coolest value
            if (viewModel.SystemFailureTc.Value < viewModel.TcWarmest.Value)
            {
                viewModel.SystemFailureTc.Status = ParameterStatus.Error;
                viewModel.SystemFailureTc.StatusMessage = String.Format(Strings.LocalizedText23, viewModel.TcWarmest.Value);
            }

            // Mirrors the PowerOnTc pair, so the same overwrite of the lower-bound message by the
            // upper-bound one applies to SystemFailureTc.
            if (viewModel.SystemFailureTc.Value > viewModel.TcCoolest.Value)
            {
                viewModel.SystemFailureTc.Status = ParameterStatus.Error;
                viewModel.SystemFailureTc.StatusMessage = String.Format(Strings.LocalizedText22, viewModel.TcCoolest.Value);
            }
        }
        #endregion Tc Limit Constraints

    }
}
