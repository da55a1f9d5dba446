/*
 * Holds the tunable-white settings as typed parameters keyed by name, each with a range and
 * default, and keeps dependent values consistent when one of them changes. Construction builds the
 * parameter dictionary, applies defaults and attaches the validator delegates. After
 * SubscribeEvents, each PropertyChanged is routed by the current configuration method and
 * light-output mode to handlers. These convert between chromaticity coordinates and physical
 * colour temperatures, recompute LED lumen and AOC values and their limits, tighten the bounds of
 * the Tc parameters and rebuild the duty-cycle table. Replacing the view model runs the same steps
 * as one ordered chain with events suspended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FeatureGenerics.Validator;
using FeatureGenerics.ViewModel;
using Utility;

namespace FeatureTunableWhite
{
    /// <summary>
    /// Every typed property below casts an entry of the shared Parameters dictionary, so the
    /// dictionary has to be built before any of them is read, and the cast type must match the type
    /// used when the entry was created or an InvalidCastException follows.
    /// </summary>
    public class TunableWhiteViewModelData : FeatureViewModel
    {
        #region Constants
        const int TC_PHYSICAL_COOLEST_MAX = 10000;          // maximum value in Kelvin
        const int TC_PHYSICAL_COOLEST_MIN = 1000;           // minimum value in Kelvin
        const int TC_PHYSICAL_WARMEST_MAX = 10000;          // maximum value in Kelvin
        const int TC_PHYSICAL_WARMEST_MIN = 1000;           // minimum value in Kelvin
        #endregion

        #region Constructor
        internal TunableWhiteViewModelData(String featureId, String readableName,
                    Int32 featureVersion = 1, Int32? featureIdExtension = null) :
            base(featureId, readableName, featureVersion, featureIdExtension)
        {
            // HasEnabled is set from a ConstantTable comparison rather than a literal.
            HasEnabled = ConstantTable.GetInt(0) != 0;

            // XYMultiplyFactor scales between the integer chromaticity values stored in CoolX,
            // CoolY, WarmX and WarmY and fractional coordinates; with a factor of 10000, a stored
            // 3127 would stand for 0.3127. It must be set before any conversion handler runs.
            XYMultiplyFactor = ConstantTable.GetInt(7);
            // The dictionary must exist before InitializeDefaults, which writes Max, Min and Value
            // into its entries by key.
            InitializeParameterDictionary();
            InitializeDefaults();
            // The validator delegates are attached here and again in the copy constructor, so both
            // construction paths validate and correct the model the same way.
            ValidateModelDelegate = new ViewModelValidator.ValidateModel(TunableWhiteValidator.ValidateViewModel);
            CorrectModelDelegate = new ViewModelValidator.CorrectModel(TunableWhiteValidator.ValidateTunableWhiteViewModel);
        }

        /// <summary>
        /// Used only by Clone. It builds a fresh Parameters dictionary for the new object instead
        /// of reusing the source's, and it does not call InitializeDefaults; values come from the
        /// source through base.Copy.
        /// </summary>
        private TunableWhiteViewModelData(TunableWhiteViewModelData model) :
            base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            ValidateModelDelegate = new ViewModelValidator.ValidateModel(TunableWhiteValidator.ValidateViewModel);
            CorrectModelDelegate = new ViewModelValidator.CorrectModel(TunableWhiteValidator.ValidateTunableWhiteViewModel);
            // XYMultiplyFactor is a plain property outside the dictionary, so it is copied by
            // hand.
            XYMultiplyFactor = model.XYMultiplyFactor;

            InitializeParameterDictionary();

            // These three values live outside Parameters and are copied one by one. The two AOC
            // bounds must be in place before RecalculateAoc at the end reads them.
            CctLightOutputControlOptions = model.CctLightOutputControlOptions;
            CctMinimumAoc = model.CctMinimumAoc;
            CctMaximumAoc = model.CctMaximumAoc;
            base.Copy(model);
            // Runs after base.Copy so it branches on the copied LightOutputOverTc value and sets
            // the AOC limits from the copied rated values and CCT AOC bounds.
            RecalculateAoc();
        }

        /// <summary>
        /// A plain byte kept outside the Parameters dictionary. InitializeDefaults sets it and the
        /// copy constructor copies it explicitly.
        /// </summary>
        public byte CctLightOutputControlOptions { get; set; }
        public Dictionary<int, string> ConfigurationMethodList => TunableWhiteDefaults.ConfigurationMethodList;
        #endregion

        #region Public Properties
        public Parameter<byte> ConfigurationMethod => (Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.ConfigurationMethod];
        public Parameter<UInt16> CoolX => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolX];
        public Parameter<UInt16> CoolY => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolY];
        public Parameter<Int32> TcPhysicalCoolest => (Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalCoolest];
        public Parameter<Int32> CoolRatedLm => (Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedLm];
        public Parameter<Int32> CoolRatedCurrent => (Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedCurrent];
        public Parameter<UInt16> WarmX => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmX];
        public Parameter<UInt16> WarmY => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmY];
        public Parameter<Int32> TcPhysicalWarmest => (Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalWarmest];
        public Parameter<Int32> WarmRatedLm => (Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedLm];
        public Parameter<Int32> WarmRatedCurrent => (Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedCurrent];
        public Parameter<byte> LightOutputOverTc => (Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.LightOutputOverTc];
        public Dictionary<int, string> LightOutputOverTcList { get; set; } = new Dictionary<int, string>();
        public Parameter<UInt16> PowerOnTc => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.PowerOnTc];
        public Parameter<UInt16> CoolAOC => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolAOC];
        public Parameter<UInt16> WarmAOC => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmAOC];
        public ContainerParameter<DutyCyclesParameter> DutyCycles => (ContainerParameter<DutyCyclesParameter>)Parameters[Utility.FeatureSet.TunableWhite.DutyCycles];
        public Parameter<UInt16> TcCoolest => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcCoolest];
        public Parameter<UInt16> TcWarmest => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcWarmest];
        public Parameter<UInt16> SystemFailureTc => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.SystemFailureTc];
        public Parameter<UInt16> CoolLedLm => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolLedLm];
        public Parameter<UInt16> WarmLedLm => (Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmLedLm];
        public Parameter<short> TcOffset => (Parameter<short>)Parameters[Utility.FeatureSet.TunableWhite.TcOffset];
        /// <summary>
        /// Divisor and multiplier used by every XY conversion in this class; it is set in both
        /// constructors.
        /// </summary>
        public Int32 XYMultiplyFactor { get; set; }
        /// <summary>
        /// Lower AOC bound read by RecalculateAoc. It is used directly in interpolate mode and
        /// passed through the efficacy-based formulas in constant mode.
        /// </summary>
        public UInt16 CctMinimumAoc { get; set; }
        public UInt16 CctMaximumAoc { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// After calling the base, hooks the two handlers that keep dependent parameters in step.
        /// Each extra call adds the handlers again, so they would then run once per subscription.
        /// </summary>
        public override void SubscribeEvents()
        {
            base.SubscribeEvents();
            ViewModelReplaced += ViewModelReplacedHandler;
            PropertyChanged += ViewModelPropertyChanged;
        }

        /// <summary>
        /// Mirrors SubscribeEvents; removing a handler that was never added has no effect for C#
        /// events.
        /// </summary>
        public override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();
            ViewModelReplaced -= ViewModelReplacedHandler;
            PropertyChanged -= ViewModelPropertyChanged;
        }

        public override object Clone()
        {
            // Goes through the private copy constructor, so the clone gets its own Parameters
            // dictionary and validator delegates.
            return new TunableWhiteViewModelData(this);
        }

        public override void Copy(FeatureViewModel model)
        {
            // Only a TunableWhiteViewModelData can be copied in; any other FeatureViewModel, or
            // null, makes the cast yield null and leads to the exception below.
            TunableWhiteViewModelData tunableWhiteModel = model as TunableWhiteViewModelData;
            if (tunableWhiteModel == null)
            {
                throw new ArgumentException(ResourceStringDecryptor.LookupString(27683));
            }

            // The base copy is followed by InvokeViewModelChanged, with a flag read from
            // ConstantTable, so listeners are told after the values have changed.
            base.Copy(model);
            InvokeViewModelChanged(ConstantTable.GetInt(0) != 0);
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            // A model of another type, or null, is not compared parameter by parameter; the method
            // returns the ConstantTable-derived boolean instead.
            TunableWhiteViewModelData tunableWhiteModel = other as TunableWhiteViewModelData;
            if (tunableWhiteModel == null)
            {
                return ConstantTable.GetInt(0) != 0;
            }

            // EqualsWithParams does the comparison; the two flags choose whether the enable state
            // and configuration take part.
            return EqualsWithParams(tunableWhiteModel, compareEnable, compareConfiguration);
        }

        /// <summary>
        /// Sealed so no subclass can replace it. Because both constructors call it, the dictionary
        /// they build is always this one. Each key is the same name that the handlers compare
        /// against PropertyChangedEventArgs.PropertyName, so renaming a key must be matched in
        /// those comparisons.
        /// </summary>
        public sealed override void InitializeParameterDictionary()
        {
            Parameters = new Dictionary<String, Parameter>
            {
                { Utility.FeatureSet.TunableWhite.ConfigurationMethod, new Parameter<byte>(Utility.FeatureSet.TunableWhite.ConfigurationMethod, Strings.LocalizedText03) },
                { Utility.FeatureSet.TunableWhite.CoolX, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.CoolX, Strings.LocalizedText07) },
                { Utility.FeatureSet.TunableWhite.CoolY, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.CoolY, Strings.LocalizedText08) },
                { Utility.FeatureSet.TunableWhite.TcPhysicalCoolest, new Parameter<Int32>(Utility.FeatureSet.TunableWhite.TcPhysicalCoolest, Strings.LocalizedText20) },
                { Utility.FeatureSet.TunableWhite.CoolRatedLm, new Parameter<Int32>(Utility.FeatureSet.TunableWhite.CoolRatedLm, Strings.LocalizedText06) },
                { Utility.FeatureSet.TunableWhite.CoolRatedCurrent, new Parameter<Int32>(Utility.FeatureSet.TunableWhite.CoolRatedCurrent, Strings.LocalizedText05) },
                { Utility.FeatureSet.TunableWhite.WarmX, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.WarmX, Strings.LocalizedText30) },
                { Utility.FeatureSet.TunableWhite.WarmY, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.WarmY, Strings.LocalizedText31) },
                { Utility.FeatureSet.TunableWhite.TcPhysicalWarmest, new Parameter<Int32>(Utility.FeatureSet.TunableWhite.TcPhysicalWarmest, Strings.LocalizedText21) },
                { Utility.FeatureSet.TunableWhite.WarmRatedLm, new Parameter<Int32>(Utility.FeatureSet.TunableWhite.WarmRatedLm, Strings.LocalizedText28) },
                { Utility.FeatureSet.TunableWhite.WarmRatedCurrent, new Parameter<Int32>(Utility.FeatureSet.TunableWhite.WarmRatedCurrent, Strings.LocalizedText27) },
                { Utility.FeatureSet.TunableWhite.LightOutputOverTc, new Parameter<byte>(Utility.FeatureSet.TunableWhite.LightOutputOverTc, Strings.LocalizedText13) },
                { Utility.FeatureSet.TunableWhite.PowerOnTc, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.PowerOnTc, Strings.LocalizedText16) },
                { Utility.FeatureSet.TunableWhite.CoolAOC, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.CoolAOC, Strings.LocalizedText04) },
                { Utility.FeatureSet.TunableWhite.WarmAOC, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.WarmAOC, Strings.LocalizedText26) },
                { Utility.FeatureSet.TunableWhite.DutyCycles, new ContainerParameter<DutyCyclesParameter>(Utility.FeatureSet.TunableWhite.DutyCycles, Strings.LocalizedText10) },
                { Utility.FeatureSet.TunableWhite.TcCoolest, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.TcCoolest, Strings.LocalizedText18) },
                { Utility.FeatureSet.TunableWhite.TcWarmest, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.TcWarmest, Strings.LocalizedText24) },
                { Utility.FeatureSet.TunableWhite.SystemFailureTc, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.SystemFailureTc, Strings.LocalizedText17) },
                { Utility.FeatureSet.TunableWhite.CoolLedLm, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.CoolLedLm, Strings.LocalizedText18) },
                { Utility.FeatureSet.TunableWhite.WarmLedLm, new Parameter<UInt16>(Utility.FeatureSet.TunableWhite.WarmLedLm, Strings.LocalizedText24) },
                { Utility.FeatureSet.TunableWhite.TcOffset, new Parameter<short>(Utility.FeatureSet.TunableWhite.TcOffset, Strings.LocalizedText19) },
            };
        }

        /// <summary>
        /// Writes Max, Min and Value for each parameter from ConstantTable and appends the
        /// duty-cycle entries. Because the loop uses Add, each further call appends another full
        /// set of duty-cycle entries instead of resetting them.
        /// </summary>
        public void InitializeDefaults()
        {
            ((Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.ConfigurationMethod]).Max = (byte)ConstantTable.GetInt(4);
            ((Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.ConfigurationMethod]).Min = (byte)ConstantTable.GetInt(0);
            ((Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.ConfigurationMethod]).Value = (byte)ConstantTable.GetInt(0);
            // Set here as well as in the dictionary defaults, because this option is not a
            // Parameter and would otherwise keep the byte default.
            CctLightOutputControlOptions = (byte)ConstantTable.GetInt(9);

            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolX]).Max = (UInt16)ConstantTable.GetInt(126);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolX]).Min = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolX]).Value = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolY]).Max = (UInt16)ConstantTable.GetInt(128);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolY]).Min = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolY]).Value = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalCoolest]).Max = ConstantTable.GetInt(129);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalCoolest]).Min = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalCoolest]).Value = ConstantTable.GetInt(130);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedLm]).Max = ConstantTable.GetInt(131);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedLm]).Min = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedLm]).Value = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedCurrent]).Max = ConstantTable.GetInt(7);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedCurrent]).Min = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.CoolRatedCurrent]).Value = ConstantTable.GetInt(0);

            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmX]).Max = (UInt16)ConstantTable.GetInt(126);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmX]).Min = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmX]).Value = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmY]).Max = (UInt16)ConstantTable.GetInt(128);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmY]).Min = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmY]).Value = (UInt16)ConstantTable.GetInt(127);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalWarmest]).Max = ConstantTable.GetInt(129);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalWarmest]).Min = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.TcPhysicalWarmest]).Value = ConstantTable.GetInt(5);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedLm]).Max = ConstantTable.GetInt(131);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedLm]).Min = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedLm]).Value = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedCurrent]).Max = ConstantTable.GetInt(7);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedCurrent]).Min = ConstantTable.GetInt(0);
            ((Parameter<Int32>)Parameters[Utility.FeatureSet.TunableWhite.WarmRatedCurrent]).Value = ConstantTable.GetInt(0);

            // Light Ouput over Tc.
            ((Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.LightOutputOverTc]).Max = (byte)ConstantTable.GetInt(4);
            ((Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.LightOutputOverTc]).Min = (byte)ConstantTable.GetInt(0);
            ((Parameter<byte>)Parameters[Utility.FeatureSet.TunableWhite.LightOutputOverTc]).Value = (byte)ConstantTable.GetInt(0);

            // AOC.
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.PowerOnTc]).Max = (UInt16)ConstantTable.GetInt(7);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.PowerOnTc]).Min = (UInt16)ConstantTable.GetInt(5);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.PowerOnTc]).Value = (UInt16)ConstantTable.GetInt(130);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolAOC]).Max = (UInt16)ConstantTable.GetInt(130);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolAOC]).Min = (UInt16)ConstantTable.GetInt(132);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolAOC]).Value = (UInt16)ConstantTable.GetInt(132);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmAOC]).Max = (UInt16)ConstantTable.GetInt(130);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmAOC]).Min = (UInt16)ConstantTable.GetInt(132);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmAOC]).Value = (UInt16)ConstantTable.GetInt(132);

            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolLedLm]).Max = (UInt16)ConstantTable.GetInt(7);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolLedLm]).Min = (UInt16)ConstantTable.GetInt(0);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.CoolLedLm]).Value = (UInt16)ConstantTable.GetInt(0);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmLedLm]).Max = (UInt16)ConstantTable.GetInt(7);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmLedLm]).Min = (UInt16)ConstantTable.GetInt(0);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.WarmLedLm]).Value = (UInt16)ConstantTable.GetInt(0);

            // DutyCycles and Tc's.
            for (Int32 i = ConstantTable.GetInt(0); i < ConstantTable.GetInt(27); i += ConstantTable.GetInt(4))
            {
                // Each entry starts from the DutyCyclesParameter minimum duty cycle and maximum
                // mirek. CalculateDutyCycleTc later overwrites the same index range, so the two
                // loops must keep the same bounds.
                DutyCycles.Parameters.Add(new DutyCyclesParameter(DutyCyclesParameter.MinDutyCycle, DutyCyclesParameter.MaxMirek));
            }

            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcCoolest]).Max = (UInt16)ConstantTable.GetInt(7);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcCoolest]).Min = (UInt16)ConstantTable.GetInt(5);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcCoolest]).Value = (UInt16)ConstantTable.GetInt(130);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcWarmest]).Max = (UInt16)ConstantTable.GetInt(7);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcWarmest]).Min = (UInt16)ConstantTable.GetInt(5);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.TcWarmest]).Value = (UInt16)ConstantTable.GetInt(130);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.SystemFailureTc]).Max = (UInt16)ConstantTable.GetInt(7);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.SystemFailureTc]).Min = (UInt16)ConstantTable.GetInt(5);
            ((Parameter<UInt16>)Parameters[Utility.FeatureSet.TunableWhite.SystemFailureTc]).Value = (UInt16)ConstantTable.GetInt(130);

            // Tc Offset
            ((Parameter<short>)Parameters[Utility.FeatureSet.TunableWhite.TcOffset]).Max = (short)ConstantTable.GetInt(133);
            ((Parameter<short>)Parameters[Utility.FeatureSet.TunableWhite.TcOffset]).Min = (short)ConstantTable.GetInt(134);
            ((Parameter<short>)Parameters[Utility.FeatureSet.TunableWhite.TcOffset]).Value = (short)ConstantTable.GetInt(0);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Brings every derived value in line with a whole replaced model. The ranges come first so
        /// the physical temperature bounds match the method. LED lumens come before AOC limits. The
        /// Tc bounds are set before PowerOnTc and SystemFailureTc are clamped to them. The
        /// duty-cycle table comes last so it sees the final values.
        /// </summary>
        private void ViewModelReplacedHandler(object sender, EventArgs e)
        {
            // Events stay suspended for the whole chain and resume only after the last step, so
            // the writes below happen while firing is off.
            SuspendEvents();
            ConfigurationMethodHandleRanges();
            RecalculateLedLm();
            RecalculateAoc();
            AdjustTcMinimums();
            AdjustTcMaximums();
            DetectDutyCycleConstantChanged();
            CalculateDutyCycleTc();
            ResumeEvents();
        }

        /// <summary>
        /// Ignored while FireEvents is false. Otherwise one change can pass through up to four
        /// stages in turn: configuration-method handling, light-output handling, Tc bound
        /// adjustment when a physical temperature changed, and finally the duty-cycle check.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (FireEvents)
            {
                // In XY mode the chromaticity coordinates drive the temperatures. The
                // ConstantTable value in the next branch selects the CCT mode, where the
                // temperatures drive the coordinates. Any other method value skips both.
                if (ConfigurationMethod.Value == TunableWhiteDefaults.CONFIGURATION_BY_XY)
                {
                    ColorBasedPropertyChanged(e);
                }
                else if (ConfigurationMethod.Value == ConstantTable.GetInt(4))
                {
                    CctBasedPropertyChanged(e);
                }

                // The light-output mode decides which inputs trigger recalculating LED lumens and
                // AOC limits; a value matching neither branch skips this stage.
                if (LightOutputOverTc.Value == TunableWhiteDefaults.LIGHT_OUTPUT_CONSTANT)
                {
                    TcDutyCycleConstantChanged(e);
                }
                else if (LightOutputOverTc.Value == ConstantTable.GetInt(4))
                {
                    InterpolateDutyCycleConstantChanged(e);
                }

                // A new coolest physical temperature moves the upper bound of the Tc parameters
                // and a new warmest one moves the lower bound. In both cases PowerOnTc and
                // SystemFailureTc are then re-clamped into the new window.
                if (e.PropertyName == Utility.FeatureSet.TunableWhite.TcPhysicalCoolest)
                {
                    AdjustTcMaximums();
                    DetectDutyCycleConstantChanged();
                }
                else if (e.PropertyName == Utility.FeatureSet.TunableWhite.TcPhysicalWarmest)
                {
                    AdjustTcMinimums();
                    DetectDutyCycleConstantChanged();
                }

                // Runs for every change, whatever the mode, so the duty-cycle table follows
                // chromaticity and rated-value edits in both configuration methods.
                DetectChromaticityChanged(e);
            }
        }
        #endregion

        #region ConfigurationMethodChanged Subroutines
        /// <summary>
        /// In XY mode, switching into the method resets the temperature ranges and derives XY from
        /// the current temperatures; after that, editing a coordinate recomputes the matching
        /// physical temperature.
        /// </summary>
        private void ColorBasedPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Utility.FeatureSet.TunableWhite.ConfigurationMethod)
            {
                // Ranges are reset before the coordinates are derived, so SetupTcandChromaticity
                // works from temperatures under the XY-mode bounds.
                ConfigurationMethodHandleRanges();
                SetupTcandChromaticity();
                return;
            }

            if (e.PropertyName == Utility.FeatureSet.TunableWhite.CoolX || e.PropertyName == Utility.FeatureSet.TunableWhite.CoolY)
            {
                // X is divided by XYMultiplyFactor and Y by a ConstantTable value, then the colour
                // temperature approximation is rounded to a whole number. Both coordinates are
                // read, so a change to either one recomputes the same temperature.
                TcPhysicalCoolest.Value = (UInt16)Math.Round(TunableWhiteUtility.ColorTemperatureApproximation(CoolX.Value / (Double)XYMultiplyFactor, CoolY.Value / ConstantTable.GetDouble(53)));
                return;
            }

            if (e.PropertyName == Utility.FeatureSet.TunableWhite.WarmX || e.PropertyName == Utility.FeatureSet.TunableWhite.WarmY)
            {
                TcPhysicalWarmest.Value = (UInt16)Math.Round(TunableWhiteUtility.ColorTemperatureApproximation(WarmX.Value / (Double)XYMultiplyFactor, WarmY.Value / ConstantTable.GetDouble(53)));
            }
        }

        /// <summary>
        /// In CCT mode the temperatures are the inputs and the coordinates are derived from them;
        /// switching into this mode changes only the ranges.
        /// </summary>
        private void CctBasedPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Utility.FeatureSet.TunableWhite.ConfigurationMethod)
            {
                ConfigurationMethodHandleRanges();
                return;
            }

            // The IsValid check keeps a temperature outside its current range from overwriting the
            // stored coordinates.
            if (e.PropertyName == Utility.FeatureSet.TunableWhite.TcPhysicalCoolest && TcPhysicalCoolest.IsValid)
            {
                // ApproximateX returns a fractional coordinate, which is scaled by
                // XYMultiplyFactor and rounded to the stored integer; with a factor of 10000,
                // 0.3127 would be stored as 3127.
                CoolX.Value = (UInt16)Math.Round(TunableWhiteUtility.ApproximateX(TcPhysicalCoolest.Value) * XYMultiplyFactor);
                CoolY.Value = (UInt16)Math.Round(TunableWhiteUtility.ApproximateY(TcPhysicalCoolest.Value) * XYMultiplyFactor);
                return;
            }

            if (e.PropertyName == Utility.FeatureSet.TunableWhite.TcPhysicalWarmest && TcPhysicalWarmest.IsValid)
            {
                WarmX.Value = (UInt16)Math.Round(TunableWhiteUtility.ApproximateX(TcPhysicalWarmest.Value) * XYMultiplyFactor);
                WarmY.Value = (UInt16)Math.Round(TunableWhiteUtility.ApproximateY(TcPhysicalWarmest.Value) * XYMultiplyFactor);
            }
        }

        /// <summary>
        /// Sets the Min and Max of both physical temperatures for the current configuration method.
        /// A method matching neither branch leaves the ranges as they were.
        /// </summary>
        private void ConfigurationMethodHandleRanges()
        {
            if (ConfigurationMethod.Value == TunableWhiteDefaults.CONFIGURATION_BY_XY)
            {
                TcPhysicalCoolest.Min = ConstantTable.GetInt(0);
                TcPhysicalCoolest.Max = ConstantTable.GetInt(129);
                TcPhysicalWarmest.Min = ConstantTable.GetInt(0);
                TcPhysicalWarmest.Max = ConstantTable.GetInt(129);
                return;
            }

            if (ConfigurationMethod.Value == ConstantTable.GetInt(4))
            {
                TcPhysicalCoolest.Min = ConstantTable.GetInt(103);
                TcPhysicalCoolest.Max = ConstantTable.GetInt(104);
                TcPhysicalWarmest.Min = ConstantTable.GetInt(103);
                TcPhysicalWarmest.Max = ConstantTable.GetInt(104);
            }
        }
        #endregion

        #region LightOutputOverTcChanged Subroutines
        /// <summary>
        /// In constant-output mode, a change to the cool AOC, warm LED lumen or any rated lumen or
        /// current recomputes the LED lumens and warm AOC. A change to the mode itself or any rated
        /// value recomputes the AOC limits.
        /// </summary>
        private void TcDutyCycleConstantChanged(PropertyChangedEventArgs e)
        {
            if (new List<String>
            {
                Utility.FeatureSet.TunableWhite.CoolAOC,
                Utility.FeatureSet.TunableWhite.CoolRatedLm,
                Utility.FeatureSet.TunableWhite.CoolRatedCurrent,
                Utility.FeatureSet.TunableWhite.WarmLedLm,
                Utility.FeatureSet.TunableWhite.WarmRatedLm,
                Utility.FeatureSet.TunableWhite.WarmRatedCurrent,
            }.Contains(e.PropertyName))
            {
                RecalculateLedLm();
            }

            // Rated lumens and currents appear in both lists, so such a change recomputes lumens
            // first and then the AOC limits.
            if (new List<String>
            {
                Utility.FeatureSet.TunableWhite.LightOutputOverTc,
                Utility.FeatureSet.TunableWhite.CoolRatedLm,
                Utility.FeatureSet.TunableWhite.CoolRatedCurrent,
                Utility.FeatureSet.TunableWhite.WarmRatedLm,
                Utility.FeatureSet.TunableWhite.WarmRatedCurrent,
            }.Contains(e.PropertyName))
            {
                RecalculateAoc();
            }
        }

        /// <summary>
        /// In interpolate mode, either AOC or any rated value recomputes both LED lumens. The AOC
        /// limits depend only on the CCT bounds here, so they are recomputed only when the mode
        /// changes.
        /// </summary>
        private void InterpolateDutyCycleConstantChanged(PropertyChangedEventArgs e)
        {
            if (new List<String>
            {
                Utility.FeatureSet.TunableWhite.CoolAOC,
                Utility.FeatureSet.TunableWhite.CoolRatedLm,
                Utility.FeatureSet.TunableWhite.CoolRatedCurrent,
                Utility.FeatureSet.TunableWhite.WarmAOC,
                Utility.FeatureSet.TunableWhite.WarmRatedLm,
                Utility.FeatureSet.TunableWhite.WarmRatedCurrent,
            }.Contains(e.PropertyName))
            {
                RecalculateLedLm();
            }

            if (e.PropertyName == Utility.FeatureSet.TunableWhite.LightOutputOverTc)
            {
                RecalculateAoc();
            }
        }
        #endregion

        #region Detect Chromaticity Changed Subroutines
        /// <summary>
        /// Any change to the four chromaticity coordinates or the four rated lumen and current
        /// values rebuilds the duty-cycle table; other properties leave it alone.
        /// </summary>
        private void DetectChromaticityChanged(PropertyChangedEventArgs e)
        {
            if (new List<String> { Utility.FeatureSet.TunableWhite.CoolX, Utility.FeatureSet.TunableWhite.CoolY,
                Utility.FeatureSet.TunableWhite.WarmX, Utility.FeatureSet.TunableWhite.WarmY, Utility.FeatureSet.TunableWhite.CoolRatedLm, Utility.FeatureSet.TunableWhite.CoolRatedCurrent,
                Utility.FeatureSet.TunableWhite.WarmRatedLm, Utility.FeatureSet.TunableWhite.WarmRatedCurrent, }.Contains(e.PropertyName))
            {
                CalculateDutyCycleTc();
            }
        }
        #endregion

        #region Adjust Tc Minimums
        /// <summary>
        /// TcPhysicalWarmest becomes the lower bound of all four Tc parameters. The Int32 value is
        /// narrowed to UInt16, which keeps only the low 16 bits in the default unchecked context.
        /// </summary>
        private void AdjustTcMinimums()
        {
            PowerOnTc.Min = (UInt16)TcPhysicalWarmest.Value;
            TcCoolest.Min = (UInt16)TcPhysicalWarmest.Value;
            TcWarmest.Min = (UInt16)TcPhysicalWarmest.Value;
            SystemFailureTc.Min = (UInt16)TcPhysicalWarmest.Value;
        }
        #endregion

        #region Adjust Tc Maximums
        /// <summary>
        /// TcPhysicalCoolest becomes the upper bound of the same four parameters, narrowed to
        /// UInt16 the same way.
        /// </summary>
        private void AdjustTcMaximums()
        {
            PowerOnTc.Max = (UInt16)TcPhysicalCoolest.Value;
            TcCoolest.Max = (UInt16)TcPhysicalCoolest.Value;
            TcWarmest.Max = (UInt16)TcPhysicalCoolest.Value;
            SystemFailureTc.Max = (UInt16)TcPhysicalCoolest.Value;
        }
        #endregion

        #region Detect and Adjust Duty Cycle Constants
        /// <summary>
        /// Clamps PowerOnTc and SystemFailureTc into the window from TcWarmest to TcCoolest. With
        /// TcWarmest 2700 and TcCoolest 6500, a PowerOnTc of 2000 becomes 2700 and one of 7000
        /// becomes 6500. The lower checks run first, so if TcWarmest exceeds TcCoolest, the upper
        /// clamp decides the result.
        /// </summary>
        private void DetectDutyCycleConstantChanged()
        {
            if (PowerOnTc.Value < TcWarmest.Value)
            {
                PowerOnTc.Value = TcWarmest.Value;
            }

            if (SystemFailureTc.Value < TcWarmest.Value)
            {
                SystemFailureTc.Value = TcWarmest.Value;
            }

            if (PowerOnTc.Value > TcCoolest.Value)
            {
                PowerOnTc.Value = TcCoolest.Value;
            }

            if (SystemFailureTc.Value > TcCoolest.Value)
            {
                SystemFailureTc.Value = TcCoolest.Value;
            }
        }
        #endregion

        #region Setup Tc and Chromaticity
        /// <summary>
        /// Derives all four stored coordinates from the current physical temperatures, scaled and
        /// rounded the same way as in CctBasedPropertyChanged.
        /// </summary>
        private void SetupTcandChromaticity()
        {
            base.SuspendEvents();   // To suspend firing of events while updating parameters.

            // Establish Cool and Warm ChromaticityX and Y Ranges
            CoolX.Value = (ushort)Math.Round(TunableWhiteUtility.ApproximateX(TcPhysicalCoolest.Value) * XYMultiplyFactor);
            CoolY.Value = (ushort)Math.Round(TunableWhiteUtility.ApproximateY(TcPhysicalCoolest.Value) * XYMultiplyFactor);
            WarmX.Value = (ushort)Math.Round(TunableWhiteUtility.ApproximateX(TcPhysicalWarmest.Value) * XYMultiplyFactor);
            WarmY.Value = (ushort)Math.Round(TunableWhiteUtility.ApproximateY(TcPhysicalWarmest.Value) * XYMultiplyFactor);

            base.ResumeEvents();
        }
        #endregion

        #region Recalculate LedLm and Calculate Duty Cycle
        /// <summary>
        /// In constant mode, the cool LED lumen comes from the cool AOC and cool rated values, the
        /// warm lumen is set equal to it, and the warm AOC is solved back from that lumen, so both
        /// channels give the same output. In interpolate mode each lumen is computed from its own
        /// AOC and rated values.
        /// </summary>
        private void RecalculateLedLm()
        {
            if (LightOutputOverTc.Value == TunableWhiteDefaults.LIGHT_OUTPUT_CONSTANT)
            {
                CoolLedLm.Value = (UInt16)Math.Round(TunableWhiteUtility.CoolLedLm(CoolAOC.Value, (UInt16)CoolRatedLm.Value, (UInt16)CoolRatedCurrent.Value));
                WarmLedLm.Value = CoolLedLm.Value;
                // Runs after WarmLedLm is set, because it solves the warm AOC from the lumen just
                // copied from the cool channel.
                WarmAOC.Value = (UInt16)Math.Round(TunableWhiteUtility.WarmLedAoc(WarmLedLm.Value, (UInt16)WarmRatedLm.Value, (UInt16)WarmRatedCurrent.Value));
            }
            else if (LightOutputOverTc.Value == ConstantTable.GetInt(4))
            {
                CoolLedLm.Value = (UInt16)Math.Round(TunableWhiteUtility.CoolLedLm(CoolAOC.Value, (UInt16)CoolRatedLm.Value, (UInt16)CoolRatedCurrent.Value));
                WarmLedLm.Value = (UInt16)Math.Round(TunableWhiteUtility.WarmLedLm(WarmAOC.Value, (UInt16)WarmRatedLm.Value, (UInt16)WarmRatedCurrent.Value));
            }
        }
        #endregion

        #region Recalculate AOC
        /// <summary>
        /// In constant mode, the cool and warm AOC limits are scaled from the CCT AOC bounds by the
        /// two efficacies, the rated lumens per rated current. In interpolate mode both channels
        /// take the CCT bounds unchanged. Any other mode leaves the limits as they were.
        /// </summary>
        private void RecalculateAoc()
        {
            if (LightOutputOverTc.Value == TunableWhiteDefaults.LIGHT_OUTPUT_CONSTANT)
            {
                // Get efficacy in units of lumen per ampere
                Double coolEfficacy = TunableWhiteUtility.Efficacy(CoolRatedLm.Value, CoolRatedCurrent.Value);
                Double warmEfficacy = TunableWhiteUtility.Efficacy(WarmRatedLm.Value, WarmRatedCurrent.Value);

                // Both maxima come from CctMaximumAoc and both minima from CctMinimumAoc, each
                // adjusted by the cool and warm efficacies.
                CoolAOC.Max = TunableWhiteUtility.CoolAocMax(CctMaximumAoc, coolEfficacy, warmEfficacy);
                WarmAOC.Max = TunableWhiteUtility.WarmAocMax(CctMaximumAoc, coolEfficacy, warmEfficacy);
                CoolAOC.Min = TunableWhiteUtility.CoolAocMin(CctMinimumAoc, coolEfficacy, warmEfficacy);
                WarmAOC.Min = TunableWhiteUtility.WarmAocMin(CctMinimumAoc, coolEfficacy, warmEfficacy);
            }
            else if (LightOutputOverTc.Value == ConstantTable.GetInt(4))
            {
                CoolAOC.Max = CctMaximumAoc;
                WarmAOC.Max = CctMaximumAoc;
                CoolAOC.Min = CctMinimumAoc;
                WarmAOC.Min = CctMinimumAoc;
            }
        }
        #endregion

        #region Duty Cycle and Tc Nudge
        /// <summary>
        /// Retrieves a TC Table from TunableWhiteUtility.CalculateDutyCycleTcTable and sets the parameters for DutyCycles and TC's with said data.  
        /// </summary>
        private void CalculateDutyCycleTc()
        {
            List<TunableWhiteUtility.DutyCycleTc> dutyCycleTable;

            // The table is computed from the whole view model, so it reflects whatever values the
            // calling handler has already updated.
            dutyCycleTable = TunableWhiteUtility.CalculateDutyCycleTcTable(this);
            // Uses the same index range as the loop in InitializeDefaults that created the
            // entries. Both the container and the returned table must hold at least that many
            // items, or the indexers throw ArgumentOutOfRangeException.
            for (int i = ConstantTable.GetInt(0); i < ConstantTable.GetInt(27); i += ConstantTable.GetInt(4))
            {
                DutyCycles.Parameters[i].DutyCycle.Value = dutyCycleTable[i].DutyCycle;
                // The table's DeciMirek value is stored into each entry's Mirek parameter.
                DutyCycles.Parameters[i].Mirek.Value = dutyCycleTable[i].DeciMirek;
            }
        }
        #endregion
    }
}
