/*
 * Looks up localized strings from resources embedded in this assembly, building a resource name
 * from a fixed prefix and an underscore-style culture name. The static constructor reads the UI
 * culture once and sets up a default-culture manager, plus a second manager only when that culture
 * differs. GetString tries the second manager first, then the default one, and falls back to the
 * key itself.
 */
using System;
using System.Resources;
using System.Text;
using System.Globalization;
using System.Reflection;

namespace DRAVEVIO.Robotics.Tpu.Resources
{
    public static class ResourceLocator
    {
        private static ResourceManager _defaultResourceManager;
        private static ResourceManager _resourceManager;
        private const string BasePath = "DRAVEVIO.Robotics.Tpu.Resources.Strings";
        private static readonly Assembly _resourceAssembly;
        private const string _defaultCulture = "en_US";

        static ResourceLocator()
        {
            _resourceAssembly = typeof(ResourceLocator).Assembly;
            var cultureName = CultureInfo.CurrentUICulture.ToString();
            // For example, "de-DE" becomes "de_DE", so the name becomes
            // "DRAVEVIO.Robotics.Tpu.Resources.Strings.de_DE.Resources".
            cultureName = cultureName.Replace('-', '_');
            _defaultResourceManager = new ResourceManager($"{BasePath}.{_defaultCulture}.Resources", _resourceAssembly);
            // "en-US" maps to "en_US" and leaves _resourceManager null.
            if (!cultureName.Equals(_defaultCulture, StringComparison.OrdinalIgnoreCase))
            {
                _resourceManager = new ResourceManager($"{BasePath}.{cultureName}.Resources", _resourceAssembly);
            }
        }

        public static string GetString(string key)
        {
            string value = null;
            try
            {
                if (_resourceManager != null)
                {
                    try
                    {
                        value = _resourceManager.GetString(key, CultureInfo.CurrentUICulture);
                    }
                    catch (MissingManifestResourceException)
                    {
                    }
                    if (value == null)
                    {
                        value = _defaultResourceManager.GetString(key, CultureInfo.CurrentUICulture);
                    }
                }
                else
                {
                    value = _defaultResourceManager.GetString(key, CultureInfo.CurrentUICulture);
                }
            }
            catch
            {
            }
            // An unknown key, or a default lookup that throws, yields the key text itself.
            return value ?? key;
        }
    }
}
