using FeatureGenerics.ViewModel;

namespace FeatureTunableWhite
{
    public sealed class TunableWhiteViewModel : TunableWhiteViewModelData
    {
        public TunableWhiteViewModel(string featureId,
            string readableName,
            int featureVersion = 1,
            int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            SubscribeEvents();
        }

        public override void Copy(FeatureViewModel model)
        {
            // Unsubscribe and resubscribe around copy method to prevent jumping to ConfigurationMethod change in base class.
            UnsubscribeEvents();
            base.Copy(model);
            SubscribeEvents();
            InvokeViewModelChanged(false);
        }
    }
}
