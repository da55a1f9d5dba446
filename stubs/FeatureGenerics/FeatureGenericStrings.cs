// Stand-in for the host's FeatureGenerics library: the texts it shares with every feature.
namespace FeatureGenerics
{
    public static class FeatureGenericStrings
    {
        public const string Validator_ViewModelIsNull = "The view model is null.";
        public const string Validator_IncorrectModelProvided = "The view model is not a {0}.";
        public const string Validator_ViewModelTypeIncorrect = "The view model of feature {0} has the wrong type.";
        public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is not valid.";
        public const string ViewModel_Percentage = "%";
    }
}
