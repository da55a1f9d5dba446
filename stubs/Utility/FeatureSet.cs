// Stand-in for the host's Utility library: the names of the features and of their items.
// Each value is its own name.
namespace Utility
{
    public static class FeatureSet
    {
        public static class TunableWhite
        {
            public const string FeatureId = "FeatureId";
            public const string ShortName = "ShortName";

            // Groups that are read and written together.
            public const string Values = "Values";
            public const string TcOffsetValues = "TcOffsetValues";

            // Items of the duty-cycle table.
            public const string DutyCycles = "DutyCycles";
            public const string DutyCycle = "DutyCycle";
            public const string Mirek = "Mirek";
            public const string IsCalibrated = "IsCalibrated";

            public const string ConfigurationMethod = "ConfigurationMethod";
            public const string CoolX = "CoolX";
            public const string CoolY = "CoolY";
            public const string TcPhysicalCoolest = "TcPhysicalCoolest";
            public const string CoolRatedLm = "CoolRatedLm";
            public const string CoolRatedCurrent = "CoolRatedCurrent";
            public const string WarmX = "WarmX";
            public const string WarmY = "WarmY";
            public const string TcPhysicalWarmest = "TcPhysicalWarmest";
            public const string WarmRatedLm = "WarmRatedLm";
            public const string WarmRatedCurrent = "WarmRatedCurrent";
            public const string LightOutputOverTc = "LightOutputOverTc";
            public const string PowerOnTc = "PowerOnTc";
            public const string CoolAOC = "CoolAOC";
            public const string WarmAOC = "WarmAOC";
            public const string TcCoolest = "TcCoolest";
            public const string TcWarmest = "TcWarmest";
            public const string SystemFailureTc = "SystemFailureTc";
            public const string CoolLedLm = "CoolLedLm";
            public const string WarmLedLm = "WarmLedLm";
            public const string TcOffset = "TcOffset";
        }
    }
}
