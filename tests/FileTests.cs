/*
 * Checks saving and loading a configuration through the handler's IFileDataHandler side and
 * ConfigurationFile. A saved model must load back equal, with typed columns. An invalid model, or
 * a false argument to GetFeatureData, gives no items. Loading must throw when the file lacks an
 * item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FeatureTunableWhite;
using TunableWhiteExample;
using Xunit;

namespace TunableWhiteTests
{
    public class FileTests
    {
        [Fact]
        public void SavedConfigurationLoadsBackEqualWithItsColumnTypes()
        {
            var host = new Host().WithProperties();
            host.Model.CoolX.Value = 3100;
            host.Model.WarmRatedLm.Value = 950;
            host.Model.CoolAOC.Value = 450;
            host.Model.DutyCycles.Parameters[7].Mirek.Value = 2222;
            host.Model.TcOffset.Value = -40;
            // The clone holds the saved values; the model is then changed, so the load has to
            // bring them back.
            var saved = (TunableWhiteViewModelData)host.Model.Clone();
            var path = Path.GetTempFileName();
            ConfigurationFile.Save(host.Files.GetFeatureData(true), path);

            host.Model.CoolX.Value = 3000;
            host.Model.TcOffset.Value = 10;
            var file = ConfigurationFile.Load(path, host.Model);
            var loaded = (TunableWhiteViewModelData)host.Files.SetFeatureData(file, true, true);
            File.Delete(path);

            Assert.True(saved.EqualsViewModelFromDevice(loaded, true, true));
            // Columns keep the parameter's value type: ushort for CoolX and short for the signed
            // TcOffset.
            Assert.Equal(typeof(ushort), file.ItemData["CoolX"].FeatureData.Columns[0].DataType);
            Assert.Equal(typeof(short), file.ItemData["TcOffset"].FeatureData.Columns[0].DataType);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void InvalidModelOrSavingNotAllowedGivesNoItems()
        {
            var host = new Host().WithProperties();
            // With false, GetFeatureData yields no items even for a valid model, and it reports no
            // error.
            Assert.Empty(host.Files.GetFeatureData(false).ItemData);
            Assert.Empty(host.Errors);

            // 5000 is above the CoolAOC limit derived from the properties' maximum of 1000. The
            // model is therefore invalid, so saving yields no items and exactly one error message.
            host.Model.CoolAOC.Value = 5000;
            Assert.False(host.Files.IsDataValidForSaving());
            Assert.Empty(host.Files.GetFeatureData(true).ItemData);
            Assert.Single(host.Errors);
        }

        [Fact]
        public void LoadingWithoutConfigurationKeepsTheOldValuesAndAMissingItemThrows()
        {
            var host = new Host().WithProperties();
            var data = host.Files.GetFeatureData(true);
            host.Model.TcPhysicalWarmest.Value = 6600;

            // The returned model is a separate object that keeps the changed 6600 rather than the
            // file's value. Its parameter is marked invalid, while the host model's own status is
            // left untouched.
            var kept = (TunableWhiteViewModelData)host.Files.SetFeatureData(data, true, false);

            Assert.NotSame(host.Model, kept);
            Assert.Equal(6600, kept.TcPhysicalWarmest.Value);
            Assert.False(kept.TcPhysicalWarmest.IsValid);
            Assert.True(host.Model.TcPhysicalWarmest.IsValid);

            // With an item missing, a load that takes the configuration throws
            // KeyNotFoundException.
            data.ItemData.Remove("WarmAOC");
            Assert.Throws<KeyNotFoundException>(() => host.Files.SetFeatureData(data, true, true));
        }
    }
}
