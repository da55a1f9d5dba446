/*
 * Copies tunable-white device property values into a tunable-white view model. ApplyProperties
 * checks the model's type, then hands over the properties only if they are tunable-white
 * properties; any other kind is silently ignored. The work then runs in three stages: AOC limits,
 * cool/warm recalibration values and light-output-over-Tc options. Every nullable device value is
 * copied only when present, so a missing value leaves the model's earlier setting in place. The
 * light-output options filter a default list by a bitmask and set an out-of-range status when
 * nothing usable remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLayerInterface.FeatureProperties;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using FeatureTunableWhite;
using Utility;

// -------------------------------------------------------------------------
internal static class TunableWhiteApplier
{
    // -------------------------------------------------------------------------
    internal static void ApplyProperties(DeviceLayerInterface.IDeviceProperties properties, FeatureGenerics.ViewModel.FeatureViewModel model)
    {
        // A null model is rejected first, so the type check below can safely read model.FeatureId
        // for its error message.
        if (model == null)
        {
            throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
        }

        var castedViewModel = model as TunableWhiteViewModelData;
        if (castedViewModel == null)
        {
            throw new InvalidCastException(string.Format(FeatureGenericStrings.Validator_ViewModelTypeIncorrect,
                model.FeatureId));
        }

        // The 'as' cast gives null for a null argument or for properties of another feature, and
        // the callee treats that as nothing to apply rather than as an error.
        UpdateTunableWhiteViewModelFromProperties(properties as DeviceLayerInterface.FeatureProperties.IPropertiesTunableWhite,
            castedViewModel);
    }

    // -------------------------------------------------------------------------
    private static void UpdateTunableWhiteViewModelFromProperties(IPropertiesTunableWhite properties, TunableWhiteViewModelData model)
    {
        // Returning here leaves the model completely untouched.
        if (properties == null)
        {
            return;
        }

        UpdateBasicViewModelFromProperties(properties, model);
        UpdateRecalibrationViewModelFromProperties(properties, model);
        ReadApplicationSpecificProperties(properties, model);
    }

    // -------------------------------------------------------------------------
    private static void UpdateBasicViewModelFromProperties(IPropertiesTunableWhite properties, TunableWhiteViewModelData model)
    {
        // Each limit is written only when the device reported it; a null keeps whatever the model
        // already held.
        if (properties.CctMinimumAoc != null)
        {
            model.CctMinimumAoc = (ushort)properties.CctMinimumAoc;
        }

        if (properties.CctMaximumAoc != null)
        {
            model.CctMaximumAoc = (ushort)properties.CctMaximumAoc;
        }
    }

    private static void UpdateRecalibrationViewModelFromProperties(IPropertiesTunableWhite properties, TunableWhiteViewModelData model)
    {
        // Cool and warm chromaticity values come first, then the values that are not tied to one
        // end of the range.
        UpdateCoolViewModelFromProperties(properties, model);
        UpdateWarmViewModelFromProperties(properties, model);

        if (properties.PowerOnTc != null)
        {
            model.PowerOnTc.Value = (ushort)properties.PowerOnTc;
        }
        if (properties.CoolAoc != null)
        {
            model.CoolAOC.Value = (ushort)properties.CoolAoc;                
        }
        if (properties.WarmAoc != null)
        {
            model.WarmAOC.Value = (ushort)properties.WarmAoc;
        }

        if (properties.SystemFailureTc != null)
        {
            model.SystemFailureTc.Value = (ushort)properties.SystemFailureTc;

        }
    }

    private static void UpdateWarmViewModelFromProperties(IPropertiesTunableWhite properties, TunableWhiteViewModelData model)
    {
        if (properties.WarmX != null)
        {
            model.WarmX.Value = (ushort)properties.WarmX;
        }
        if (properties.WarmY != null)
        {
            model.WarmY.Value = (ushort)properties.WarmY;
        }
        if (properties.TcPhysicalWarmest != null)
        {
            // The physical warmest value fills two model fields: the int-typed physical one and
            // TcWarmest, which is narrowed to ushort through an int.
            model.TcPhysicalWarmest.Value = (int)properties.TcPhysicalWarmest;
            model.TcWarmest.Value = (ushort)(int)properties.TcPhysicalWarmest;
        }
        if (properties.WarmRatedLm != null)
        {
            model.WarmRatedLm.Value = (int)properties.WarmRatedLm;
        }
        if (properties.WarmRatedCurrent != null)
        {
            model.WarmRatedCurrent.Value = (int)properties.WarmRatedCurrent;
        }
    }

    // -------------------------------------------------------------------------
    private static void UpdateCoolViewModelFromProperties(IPropertiesTunableWhite properties, TunableWhiteViewModelData model)
    {
        if (properties.CoolX != null)
        {
            model.CoolX.Value = (ushort)properties.CoolX;
        }
        if (properties.CoolY != null)
        {
            model.CoolY.Value = (ushort)properties.CoolY;
        }

        if (properties.TcPhysicalCoolest != null)
        {
            // As on the warm side, the coolest value feeds both the int-typed physical field and
            // the ushort TcCoolest.
            model.TcPhysicalCoolest.Value = (int)properties.TcPhysicalCoolest;
            model.TcCoolest.Value = (ushort)(int)properties.TcPhysicalCoolest;
        }
        if (properties.CoolRatedLm != null)
        {
            model.CoolRatedLm.Value = (int)properties.CoolRatedLm;
        }
        if (properties.CoolRatedCurrent != null)
        {
            model.CoolRatedCurrent.Value = (int)properties.CoolRatedCurrent;
        }
    }

    // -------------------------------------------------------------------------
    private static void ReadApplicationSpecificProperties(IPropertiesTunableWhite properties, TunableWhiteViewModelData model)
    {
        // Without reported options, the full default list is shown and the option byte comes from
        // the constant table. LightOutputOverTc gets no value, only an out-of-range status.
        if (properties.CctLightOutputControlOptions == null)
        {
            model.LightOutputOverTcList = TunableWhiteDefaults.LightOutputOverTcList;
            model.CctLightOutputControlOptions = (byte)ConstantTable.GetInt(0);
            model.LightOutputOverTc.Status = ParameterStatus.OutOfRange;
            model.LightOutputOverTc.StatusMessage = Strings.LocalizedText15;
            return;
        }

        model.CctLightOutputControlOptions = properties.CctLightOutputControlOptions.Value;
        // The list shown to the user holds only the defaults allowed by the reported option bits.
        model.LightOutputOverTcList = GetOverTcList(model.CctLightOutputControlOptions);

        // An empty list means no default entry passed the bit test, so no step count can be
        // chosen.
        if (model.LightOutputOverTcList.Any() == false)
        {
            model.LightOutputOverTc.Status = ParameterStatus.OutOfRange;
            model.LightOutputOverTc.StatusMessage = Strings.LocalizedText15;
            return;
        }
        // The first remaining entry becomes the selected value. Its int key goes through its
        // string form to a byte, so keys outside 0 to 255, for example 300 or -1, fail the parse.
        KeyValuePair<int, string> firstPair = model.LightOutputOverTcList.First();
        byte tcStepsToSetLightOutput;                     
        if (byte.TryParse(firstPair.Key.ToString(),out tcStepsToSetLightOutput) == false)
        {
            // A key that does not fit a byte gets a different status message from the empty-list
            // case.
            model.LightOutputOverTc.Status = ParameterStatus.OutOfRange;
            model.LightOutputOverTc.StatusMessage = Strings.LocalizedText12;
            return;
        }
        model.LightOutputOverTc.Value = tcStepsToSetLightOutput;         
    }

    /// <summary>
    /// Each default entry is kept when Calculation.IsBitSet reports its key as set in
    /// availableOptions. The key and text are copied into a new dictionary, so the default list
    /// itself is not changed.
    /// </summary>
    private static Dictionary<int, string> GetOverTcList(byte availableOptions)
    {
        return TunableWhiteDefaults.LightOutputOverTcList.Where(o => Calculation.IsBitSet(o.Key, availableOptions))
            .ToDictionary(o => o.Key, o => o.Value);
    }
}
