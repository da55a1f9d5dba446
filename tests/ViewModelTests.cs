/*
 * Checks the tunable-white view model: what it holds before and after the driver's properties are
 * applied, and how changing one value recalculates chromaticity, Tc limits, light output and the
 * duty-cycle table. It also covers how Validate and Clip treat values that break the feature's
 * rules, and the reference-table lookups. AssertTableFollows is the shared check that the stored
 * table equals one computed afresh.
 */
using System;
using System.Linq;
using DeviceLayerInterface.FeatureProperties;
using FeatureGenerics.ViewModel;
using FeatureTunableWhite;
using Xunit;

namespace TunableWhiteTests
{
    public class ViewModelTests
    {
        private static void AssertTableFollows(TunableWhiteViewModelData model)
        {
            // Recomputes the table from the model's current values and requires the stored points
            // to match it pair by pair and in order.
            var table = TunableWhiteUtility.CalculateDutyCycleTcTable(model);
            Assert.Equal(table.Select(point => (point.DutyCycle, point.DeciMirek)),
                model.DutyCycles.Parameters.Select(point => (point.DutyCycle.Value, point.Mirek.Value)));
        }

        [Fact]
        public void ViewModelHasTwentyOneValidPointsAndOnlyTheKnownScriptId()
        {
            var plugin = new FeatureTunableWhite.FeatureTunableWhite();
            var model = Assert.IsType<TunableWhiteViewModel>(plugin.GetViewModel(1));

            model.Validate();

            Assert.Equal(21, model.DutyCycles.Parameters.Count);
            // Before any properties are applied, each point's mirek value sits at its own upper
            // limit.
            Assert.All(model.DutyCycles.Parameters, point => Assert.Equal(point.Mirek.Max, point.Mirek.Value));
            // Without a warm colour point yet, only its coordinates fail the XY limits.
            Assert.Equal(new[] { "WarmX", "WarmY" }, model.Parameters.Values.Where(parameter => !parameter.IsValid).Select(parameter => parameter.Name));
            Assert.NotNull(plugin.GetScript("TunableWhiteId", new Driver.SimulatedDriver(1)));
            // Only the known script id yields a script.
            Assert.Null(plugin.GetScript("OtherId", new Driver.SimulatedDriver(1)));
        }

        [Fact]
        public void InitializeViewModelTakesTheDriverProperties()
        {
            var model = new Host().WithProperties().Model;

            Assert.Equal((100, 1000), (model.CctMinimumAoc, model.CctMaximumAoc));
            Assert.Equal((3127, 3290, 4578, 4101), (model.CoolX.Value, model.CoolY.Value, model.WarmX.Value, model.WarmY.Value));
            Assert.Equal((1000, 700, 900, 700), (model.CoolRatedLm.Value, model.CoolRatedCurrent.Value, model.WarmRatedLm.Value, model.WarmRatedCurrent.Value));
            Assert.Equal((6500, 2700), (model.TcPhysicalCoolest.Value, model.TcPhysicalWarmest.Value));
            // TcCoolest and TcWarmest start at the physical limits.
            Assert.Equal((6500, 2700), (model.TcCoolest.Value, model.TcWarmest.Value));
            Assert.Equal(0, model.LightOutputOverTc.Value);
        }

        [Fact]
        public void LightOutputOptionsOfTheDriverSelectTheMode()
        {
            var host = new Host();
            host.Plugin.InitializeViewModel(Host.Properties(2), host.Model);
            // Options 2 leaves only mode 1 on offer, and that mode is chosen.
            Assert.Equal(new[] { 1 }, host.Model.LightOutputOverTcList.Keys);
            Assert.Equal(1, host.Model.LightOutputOverTc.Value);

            host.Plugin.InitializeViewModel(Host.Properties(null), host.Model);
            // Without options the chosen mode is no longer on offer, so it is out of range.
            Assert.Equal(ParameterStatus.OutOfRange, host.Model.LightOutputOverTc.Status);

            Assert.Throws<ArgumentException>(() => host.Plugin.InitializeViewModel(Host.Properties(), null));
        }

        [Fact]
        public void ChromaticitySetsThePhysicalTcAndTheDutyCycleTable()
        {
            var model = new Host().WithProperties().Model;
            // CoolX is moved away and back so that its value really changes. TcPhysicalCoolest
            // then reads 6508, derived from the coordinates, not the 6500 from the properties.
            model.CoolX.Value = 3000;
            model.CoolX.Value = 3127;

            Assert.Equal(6508, model.TcPhysicalCoolest.Value);
            // The 21 duty cycles step down by 5, from 100 to 0.
            Assert.Equal(Enumerable.Range(0, 21).Select(i => (byte)(100 - 5 * i)), model.DutyCycles.Parameters.Select(point => point.DutyCycle.Value));
            AssertTableFollows(model);

            var before = model.DutyCycles.Parameters[10].Mirek.Value;
            // Changing the warm lumens moves the middle point's mirek value, and the table still
            // matches a fresh calculation.
            model.WarmRatedLm.Value = 1800;
            Assert.NotEqual(before, model.DutyCycles.Parameters[10].Mirek.Value);
            AssertTableFollows(model);
        }

        [Fact]
        public void ColourTemperatureInsideTheReferenceKeysSetsChromaticity()
        {
            var model = new Host().WithProperties().Model;
            model.TcPhysicalCoolest.Value = 105;
            model.TcPhysicalWarmest.Value = 120;
            // 105 and 120 are set first so that 110 and 115 below are real changes, made while
            // configuration by Tc is on.
            model.ConfigurationMethod.Value = TunableWhiteDefaults.CONFIGURATION_BY_TC;

            model.TcPhysicalCoolest.Value = 110;
            model.TcPhysicalWarmest.Value = 115;

            // 110 and 115 lie inside the reference keys (103 to 125 in the last test), so both
            // colour points come from the table.
            Assert.Equal((1752, 1037), (model.CoolX.Value, model.CoolY.Value));
            Assert.Equal((1653, 935), (model.WarmX.Value, model.WarmY.Value));
            AssertTableFollows(model);

            model.TcPhysicalCoolest.Value = 6500;
            // 6500 lies outside the reference keys, and the cool coordinates keep their earlier
            // values.
            Assert.Equal((1752, 1037), (model.CoolX.Value, model.CoolY.Value));
        }

        [Fact]
        public void ConstantLightOutputDerivesTheWarmChannelAndFlexibleKeepsBoth()
        {
            var model = new Host().WithProperties().Model;

            model.CoolAOC.Value = 500;
            // The expected numbers fit 500 * 1000 lm / 700 mA = 714 lm for cool, the same 714 lm
            // for warm under constant output, and 714 * 700 / 900 = 555 mA for warm.
            Assert.Equal((714, 714, 555), (model.CoolLedLm.Value, model.WarmLedLm.Value, model.WarmAOC.Value));
            // The limits fit the same ratios: cool AOC 900 gives warm 1000, and cool 100 gives
            // warm 111, so neither channel leaves 100 to 1000.
            Assert.Equal((100, 900, 111, 1000), (model.CoolAOC.Min, model.CoolAOC.Max, model.WarmAOC.Min, model.WarmAOC.Max));

            model.LightOutputOverTc.Value = TunableWhiteDefaults.LIGHT_OUTPUT_FLEXIBLE;
            model.WarmAOC.Value = 300;
            // In flexible mode the warm channel follows its own AOC, 300 * 900 / 700 = 386 lm, and
            // both ranges fall back to 100 to 1000.
            Assert.Equal((714, 386, 300), (model.CoolLedLm.Value, model.WarmLedLm.Value, model.WarmAOC.Value));
            Assert.Equal((100, 1000, 100, 1000), (model.CoolAOC.Min, model.CoolAOC.Max, model.WarmAOC.Min, model.WarmAOC.Max));
        }

        [Fact]
        public void PhysicalTcMovesTheTcLimitsAndPullsPowerOnAndFailSafeInside()
        {
            // This model has no properties applied, so only the Tc values set here count.
            var model = new Host().Model;
            model.TcWarmest.Value = 3000;
            model.TcCoolest.Value = 5000;
            model.PowerOnTc.Value = 6000;
            model.SystemFailureTc.Value = 2000;

            model.TcPhysicalCoolest.Value = 5500;
            model.TcPhysicalWarmest.Value = 2500;

            foreach (var tc in new[] { model.PowerOnTc, model.TcCoolest, model.TcWarmest, model.SystemFailureTc })
            {
                // All four take the new physical range as their limits.
                Assert.Equal((2500, 5500), (tc.Min, tc.Max));
            }
            // The out-of-range values end at TcCoolest and TcWarmest, 5000 and 3000, rather than
            // at the physical limits 5500 and 2500.
            Assert.Equal((5000, 3000), (model.PowerOnTc.Value, model.SystemFailureTc.Value));
        }

        [Fact]
        public void ValidateReportsTheFeatureRulesAndClipBringsValuesInside()
        {
            var host = new Host();
            var model = host.Model;
            // Options 2 allows only mode 1, so the constant mode set next breaks a rule.
            host.Plugin.InitializeViewModel(new PropertiesTunableWhite { CctLightOutputControlOptions = 2 }, model);
            model.LightOutputOverTc.Value = TunableWhiteDefaults.LIGHT_OUTPUT_CONSTANT;
            model.TcPhysicalWarmest.Value = 7000;
            model.TcWarmest.Value = 3000;
            model.TcCoolest.Value = 5000;
            // PowerOnTc lies below TcWarmest and SystemFailureTc above TcCoolest, so both are
            // expected to be flagged.
            model.PowerOnTc.Value = 2000;
            model.SystemFailureTc.Value = 6000;

            model.Validate();

            // These rule breaks give Error, not the OutOfRange of a plain limit check.
            Assert.All(new Parameter[] { model.TcPhysicalWarmest, model.TcPhysicalCoolest, model.LightOutputOverTc, model.PowerOnTc, model.SystemFailureTc },
                parameter => Assert.Equal(ParameterStatus.Error, parameter.Status));

            model.TcOffset.Value = -2000;
            model.DutyCycles.Parameters[3].Mirek.Value = 20000;
            Assert.False(model.TcOffset.IsValid || model.DutyCycles.IsValid);
            // Clip moves both values to their limits, -1000 and 10000. The container is valid
            // again because all its points are.
            model.Clip();
            Assert.Equal((-1000, 10000), (model.TcOffset.Value, model.DutyCycles.Parameters[3].Mirek.Value));
            Assert.True(model.TcOffset.IsValid && model.DutyCycles.IsValid);
        }

        /// <summary>
        /// A minimal model of another kind, used only to make Copy refuse it.
        /// </summary>
        private sealed class OtherViewModel : FeatureViewModel
        {
            public OtherViewModel() : base("Other", "Other", 1, null) { }
            public override void InitializeParameterDictionary() { }
            public override object Clone() { return new OtherViewModel(); }
        }

        [Fact]
        public void CopyRefusesAnotherModelAndACloneIsEqualButIndependent()
        {
            var model = new Host().WithProperties().Model;
            Assert.Throws<ArgumentException>(() => model.Copy(new OtherViewModel()));

            var clone = (TunableWhiteViewModelData)model.Clone();
            Assert.True(model.EqualsViewModelFromDevice(clone, true, true));

            // Changing a point in the clone leaves the original alone, so the clone holds its own
            // points.
            clone.DutyCycles.Parameters[4].Mirek.Value = 4000;
            Assert.NotEqual(4000, model.DutyCycles.Parameters[4].Mirek.Value);
            Assert.False(model.EqualsViewModelFromDevice(clone, true, true));
        }

        [Fact]
        public void ReferenceTableGivesKeysExactlyInterpolatesBetweenAndRefusesOutside()
        {
            // 103 and 125 give table values exactly, so plain equality is used.
            Assert.Equal(0.184000, TunableWhiteUtility.ApproximateX(103));
            Assert.Equal(0.048891, TunableWhiteUtility.ApproximateY(125));

            // 105 gives a value that is compared only to six decimals.
            Assert.Equal(0.180519, TunableWhiteUtility.ApproximateX(105), 6);

            // 102 and 126 fall outside the accepted range and throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => TunableWhiteUtility.ApproximateX(126));
            Assert.Throws<ArgumentOutOfRangeException>(() => TunableWhiteUtility.ApproximateY(102));
        }
    }
}
