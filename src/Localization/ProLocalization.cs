using System.Resources;

namespace Gartetix.GartetixX.Localization
{
    /// <summary>
    /// The library's localized strings, kept in ProLocalization.resx.
    /// </summary>
    public static class ProLocalization
    {
        /// <summary>
        /// Reads the strings of ProLocalization.resx, such as InProgress.
        /// </summary>
        public static ResourceManager resMan = new ResourceManager(typeof(ProLocalization));
    }
}
