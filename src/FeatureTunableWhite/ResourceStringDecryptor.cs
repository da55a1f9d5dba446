using System.Globalization;

namespace FeatureTunableWhite
{
    /// <summary>
    /// Stand-in for the lookup of the strings that the code keeps hidden. It decodes nothing:
    /// it gives the number of the string back as text.
    /// </summary>
    internal static class ResourceStringDecryptor
    {
        internal static string LookupString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
