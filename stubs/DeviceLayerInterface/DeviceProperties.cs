// Stand-in for the host's DeviceLayerInterface library: the properties that the host knows of
// a driver. A property the driver does not report is null.
namespace DeviceLayerInterface
{
    public interface IDeviceProperties
    {
    }
}

namespace DeviceLayerInterface.FeatureProperties
{
    public interface IPropertiesTunableWhite : IDeviceProperties
    {
        ushort? CctMinimumAoc { get; }
        ushort? CctMaximumAoc { get; }
        byte? CctLightOutputControlOptions { get; }
        ushort? CoolX { get; }
        ushort? CoolY { get; }
        int? TcPhysicalCoolest { get; }
        int? CoolRatedLm { get; }
        int? CoolRatedCurrent { get; }
        ushort? WarmX { get; }
        ushort? WarmY { get; }
        int? TcPhysicalWarmest { get; }
        int? WarmRatedLm { get; }
        int? WarmRatedCurrent { get; }
        ushort? PowerOnTc { get; }
        ushort? CoolAoc { get; }
        ushort? WarmAoc { get; }
        ushort? SystemFailureTc { get; }
    }

    /// <summary>
    /// What the host fills in for a tunable-white driver.
    /// </summary>
    public class PropertiesTunableWhite : IPropertiesTunableWhite
    {
        public ushort? CctMinimumAoc { get; set; }
        public ushort? CctMaximumAoc { get; set; }
        public byte? CctLightOutputControlOptions { get; set; }
        public ushort? CoolX { get; set; }
        public ushort? CoolY { get; set; }
        public int? TcPhysicalCoolest { get; set; }
        public int? CoolRatedLm { get; set; }
        public int? CoolRatedCurrent { get; set; }
        public ushort? WarmX { get; set; }
        public ushort? WarmY { get; set; }
        public int? TcPhysicalWarmest { get; set; }
        public int? WarmRatedLm { get; set; }
        public int? WarmRatedCurrent { get; set; }
        public ushort? PowerOnTc { get; set; }
        public ushort? CoolAoc { get; set; }
        public ushort? WarmAoc { get; set; }
        public ushort? SystemFailureTc { get; set; }
    }
}
