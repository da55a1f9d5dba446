/*
 * Serves as the tunable white plugin, handing out a memory-reading script, a view model, a data
 * handler and a property applier on request. Each factory method builds a new object per call. The
 * view model always takes the TunableWhite feature id and short name, whatever optional arguments
 * are passed.
 */
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureTunableWhite
{
    public class FeatureTunableWhite : IFeaturePlugin
    {
        #region >> Constructors
        #endregion

        #region >> Events
        #endregion

        #region >> Fields
        private const string TunableWhiteId = "TunableWhiteId";
        #endregion

        #region >> Properties
        #endregion

        public string FeatureId => FeatureSet.TunableWhite.FeatureId;

        #region >> Overrides
        /// <summary>
        /// Only TunableWhiteId is recognised and yields a reader bound to the given communication
        /// manager; any other id returns null, so callers must check for null.
        /// </summary>
        public FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null)
        {
            switch (scriptId)
            {
                case TunableWhiteId:
                    return new TunableWhiteMemoryReader(commManager);
            }
            return null;
        }

        /// <summary>
        /// Only featureVersion is passed through; featureId, readableName and
        /// specialParametersObject are not used.
        /// </summary>
        public FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null)
        {
            return new TunableWhiteViewModel(FeatureSet.TunableWhite.FeatureId,
                FeatureSet.TunableWhite.ShortName, featureVersion);
        }

        /// <summary>
        /// readNode is not used; the properties are applied straight into the given view model.
        /// </summary>
        public void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null)
        {
            TunableWhiteApplier.ApplyProperties(properties, viewModel);
        }

        /// <summary>
        /// featureSet and privilegesData are not used; the handler receives only the view model.
        /// </summary>
        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null)
        {
            return new TunableWhiteDataHandler(viewModel);
        }
        #endregion

        #region >> Delegates
        #endregion

        #region >> Methods
        #endregion
    }
}
