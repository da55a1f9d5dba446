/*
 * Checks that the data handler, wired by Host to a simulated driver, puts the view model's
 * settings into the driver's two memory banks and fills its temp model back from them. Bank0
 * builds the expected bank-0 image straight from the model's fields. Write tests compare the
 * driver's bytes with that image, and the read test loads it into the driver. Each test starts
 * from a new Host, so banks, model and error list begin fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureTunableWhite;
using NetworkLayout;
using Xunit;

namespace TunableWhiteTests
{
    public class DriverTests
    {
        /// <summary>
        /// Bank 0 as the driver holds it: each field in turn, 16-bit values big-endian, the 21
        /// points after the AOCs.
        /// </summary>
        private static byte[] Bank0(TunableWhiteViewModelData model)
        {
            // The image is 1 + 10 * 2 + 1 + 3 * 2 + 21 * 3 + 3 * 2 = 97 bytes, so the point table
            // starts at byte 28 and the three trailing Tc values start at byte 91.
            var bytes = new List<byte> { model.ConfigurationMethod.Value };
            // Writes the high byte first, and the casts keep only the low 16 bits, so 3127
            // (0x0C37) adds 0x0C and then 0x37.
            void Add(int value) => bytes.AddRange(new[] { (byte)(value >> 8), (byte)value });
            Array.ForEach(new int[] { model.CoolX.Value, model.CoolY.Value, model.TcPhysicalCoolest.Value, model.CoolRatedLm.Value,
                model.CoolRatedCurrent.Value, model.WarmX.Value, model.WarmY.Value, model.TcPhysicalWarmest.Value, model.WarmRatedLm.Value,
                model.WarmRatedCurrent.Value }, Add);
            bytes.Add(model.LightOutputOverTc.Value);
            Array.ForEach(new int[] { model.PowerOnTc.Value, model.CoolAOC.Value, model.WarmAOC.Value }, Add);
            // Each point takes three bytes: its duty cycle, then its mirek value big-endian.
            foreach (var point in model.DutyCycles.Parameters)
            {
                bytes.Add(point.DutyCycle.Value);
                Add(point.Mirek.Value);
            }
            Array.ForEach(new int[] { model.TcCoolest.Value, model.TcWarmest.Value, model.SystemFailureTc.Value }, Add);
            return bytes.ToArray();
        }

        [Fact]
        public void WriteConfigurationPutsEveryFieldAtItsOffsetAndLocksTheBanks()
        {
            var host = new Host().WithProperties();
            host.Model.CoolAOC.Value = 500;
            // -25 is stored as its 16-bit two's complement, 65536 - 25 = 65511 = 0xFFE7, which is
            // what bank 1 must hold afterwards.
            host.Model.TcOffset.Value = -25;

            host.Handler.WriteConfiguration();

            Assert.Empty(host.Errors);
            Assert.Equal(97, Bank0(host.Model).Length);
            Assert.Equal(Bank0(host.Model), host.Driver.Banks[0]);
            Assert.Equal(new byte[] { 0xFF, 0xE7 }, host.Driver.Banks[1]);
            Assert.True(host.Driver.IsLocked(0) && host.Driver.IsLocked(1));
        }

        [Fact]
        public void ReadFillsTempModelFromTheDriversBytes()
        {
            // The expected model is a clone of an initialized model, so fields not set here keep
            // the property values. The reading Host starts uninitialized and can only get those
            // values from the bytes.
            var expected = (TunableWhiteViewModelData)new Host().WithProperties().Model.Clone();
            expected.ConfigurationMethod.Value = 1;
            expected.CoolX.Value = 3001;
            expected.WarmRatedCurrent.Value = 650;
            expected.LightOutputOverTc.Value = 1;
            expected.WarmAOC.Value = 420;
            expected.SystemFailureTc.Value = 4100;
            for (var i = 0; i < 21; i++)
            {
                // Duty cycles run 100, 95 ... 0 and mirek values 1500, 1597 ... 3440, so no two
                // points carry the same bytes.
                expected.DutyCycles.Parameters[i].DutyCycle.Value = (byte)(100 - 5 * i);
                expected.DutyCycles.Parameters[i].Mirek.Value = (ushort)(1500 + 97 * i);
            }
            expected.TcOffset.Value = -300;
            var host = new Host();
            host.Driver.Banks[0] = Bank0(expected);
            // 0xFED4 is 65236, the two's complement of -300.
            host.Driver.Banks[1] = new byte[] { 0xFE, 0xD4 };

            host.ReadIntoClone();

            Assert.Empty(host.Errors);
            Assert.Equal(21, host.Read.DutyCycles.Parameters.Count);
            Assert.Equal(-300, host.Read.TcOffset.Value);
            // CoolLedLm and WarmLedLm have no bytes in Bank0's image, so they are left out of the
            // comparison.
            Assert.All(expected.Parameters.Keys.Where(key => !key.EndsWith("LedLm")),
                key => Assert.True(expected.Parameters[key].Equals(host.Read.Parameters[key]), key));
        }

        [Fact]
        public void WrittenConfigurationReadsBackEqual()
        {
            var host = new Host().WithProperties();
            host.Model.TcOffset.Value = -25;
            host.Handler.WriteConfiguration();

            // The temp model starts as a clone of the written model with three values knocked off,
            // so the final comparison passes only if the read puts them back.
            host.Handler.TempModel = (TunableWhiteViewModelData)host.Model.Clone();
            host.Read.CoolX.Value = 0;
            host.Read.TcOffset.Value = 0;
            host.Read.DutyCycles.Parameters[5].Mirek.Value = 1000;
            host.Handler.ReadConfiguration();

            Assert.True(host.Model.EqualsViewModelFromDevice(host.Read, true, true));
            // Changing one rated value afterwards shows that the comparison does notice a
            // difference.
            host.Model.CoolRatedLm.Value += 1;
            Assert.False(host.Model.EqualsViewModelFromDevice(host.Read, true, true));
        }

        [Fact]
        public void CopyingTheReadModelIntoTheViewModelRecalculates()
        {
            var host = new Host().WithProperties();
            host.Handler.WriteConfiguration();
            // These changes come after the write, so the read brings back 900 and 1000. Copy must
            // then put those values into the model, and the stored point table must match one
            // computed from them.
            host.Model.WarmRatedLm.Value = 1800;
            host.Model.CoolRatedLm.Value = 500;

            host.ReadIntoClone();
            host.Model.Copy(host.Read);

            var table = TunableWhiteUtility.CalculateDutyCycleTcTable(host.Model);
            Assert.Equal(900, host.Model.WarmRatedLm.Value);
            Assert.Equal(table.Select(point => point.DeciMirek), host.Model.DutyCycles.Parameters.Select(point => point.Mirek.Value));
        }

        [Fact]
        public void NodeThatDoesNotAnswerIsReportedForEachCall()
        {
            var host = new Host().WithProperties();
            // The driver was created with address 1, while both nodes now point at address 2; each
            // read or write is expected to add two errors.
            host.Handler.ReadNode = new NetworkNode(2);
            host.Handler.WriteNode = new NetworkNode(2);

            host.ReadIntoClone();
            Assert.Equal(2, host.Errors.Count);
            // The failed read leaves the temp model as the unchanged clone of the model.
            Assert.True(host.Model.EqualsViewModelFromDevice(host.Read, true, true));

            host.Handler.WriteConfiguration();
            Assert.Equal(4, host.Errors.Count);
            // Bank 0 still holds the zeros Host put there, so nothing was written.
            Assert.All(host.Driver.Banks[0], value => Assert.Equal(0, value));
        }
    }
}
