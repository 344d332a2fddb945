using System.Globalization;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    public static class CultureHelper
    {
        /// <summary>
        /// The culture the settings keep for a controller language, e.g. "en" gives en-US.
        /// </summary>
        public static CultureInfo GetCulture(string language)
        {
            return CultureInfo.CreateSpecificCulture(language);
        }
    }
}
