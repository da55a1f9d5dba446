/*
 * Builds the plug-in's view model and data handler as the host would, and connects them to a
 * simulated driver at address 1. Bank 0 of that driver has 97 zeroed bytes and bank 1 has 2. Tests
 * reach the handler's file side through Files and its read result through Read, and error messages
 * collect in Errors.
 */
using System.Collections.Generic;
using DeviceLayerInterface.FeatureProperties;
using Driver;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureTunableWhite;
using NetworkLayout;

namespace TunableWhiteTests
{
    /// <summary>
    /// Joins the plug-in's parts as the host does, to a driver with both memory banks.
    /// </summary>
    internal sealed class Host
    {
        public readonly FeatureTunableWhite.FeatureTunableWhite Plugin = new FeatureTunableWhite.FeatureTunableWhite();
        public readonly SimulatedDriver Driver = new SimulatedDriver(1);
        public readonly List<string> Errors = new List<string>();
        public readonly TunableWhiteViewModel Model;
        public readonly FeatureDataHandlerBase Handler;

        public Host()
        {
            // The banks are sized to the 97-byte and 2-byte layouts before any read or write
            // touches them.
            Driver.Banks[0] = new byte[97];
            Driver.Banks[1] = new byte[2];
            Model = (TunableWhiteViewModel)Plugin.GetViewModel(1);
            Handler = Plugin.GetDataHandler(Model);
            // The script is looked up by the id the plug-in knows; another id yields null.
            Handler.Script = Plugin.GetScript("TunableWhiteId", Driver);
            Handler.ReadNode = new NetworkNode(1);
            Handler.WriteNode = new NetworkNode(1);
            // Each error becomes one entry, message and detail joined by a space, so tests can
            // count the calls that failed.
            Handler.ErrorMessageRaised += (message, detail) => Errors.Add(message + " " + detail);
        }

        public IFileDataHandler Files => (IFileDataHandler)Handler;

        public TunableWhiteViewModelData Read => (TunableWhiteViewModelData)Handler.TempModel;

        /// <summary>
        /// A driver with a 6500 K and a 2700 K channel that supports both light-output modes.
        /// </summary>
        public static PropertiesTunableWhite Properties(byte? options = 3)
        {
            // Options 3 offers both light-output modes; tests pass 2 or null to narrow them.
            return new PropertiesTunableWhite
            {
                CctMinimumAoc = 100, CctMaximumAoc = 1000, CctLightOutputControlOptions = options,
                CoolX = 3127, CoolY = 3290, CoolRatedLm = 1000, CoolRatedCurrent = 700, TcPhysicalCoolest = 6500,
                WarmX = 4578, WarmY = 4101, WarmRatedLm = 900, WarmRatedCurrent = 700, TcPhysicalWarmest = 2700,
            };
        }

        public Host WithProperties()
        {
            Plugin.InitializeViewModel(Properties(), Model);
            return this;
        }

        public void ReadIntoClone()
        {
            // The read fills TempModel, so TempModel is first set to a clone of the model;
            // afterwards Read shows what the driver held.
            Handler.TempModel = (FeatureViewModel)Model.Clone();
            Handler.ReadConfiguration();
        }
    }
}
