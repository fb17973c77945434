/*
 * XAML markup extension that turns a resource key into a localized string from the application's
 * Resources table. The key is fixed when the markup is parsed, and each ProvideValue call reads
 * AppSettings.selectedLanguage to choose the culture, so the text follows the language set when
 * the element loads, not later changes.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using JSD60Lib;

namespace JSD60
{
    using System.Windows.Markup;
    using JSD60.DefaultSkin;
    using JSD60.Properties;

    public class ResourceStringExtension : MarkupExtension
    {
        private readonly string _resourceKey;

        public ResourceStringExtension(string resourceKey)
        {
            _resourceKey = resourceKey;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string retVal;
            // A null language or one shorter than five characters skips the switch and uses the
            // default lookup; a five-character code such as "de-DE" is needed to reach the
            // specific cases.
            if (AppSettings.selectedLanguage != null && AppSettings.selectedLanguage.Length > 4)
            {
                switch (AppSettings.selectedLanguage)
                {
                    case "de-DE":
                        retVal = Resources.ResourceManager.GetString(_resourceKey, new System.Globalization.CultureInfo("de-DE"));
                        break;
                    case "es-ES":
                        retVal = Resources.ResourceManager.GetString(_resourceKey, new System.Globalization.CultureInfo("es-ES"));
                        break;
                    case "fr-FR":
                        retVal = Resources.ResourceManager.GetString(_resourceKey, new System.Globalization.CultureInfo("fr-FR"));
                        break;
                    // Any other language, for example "it-IT", uses the current UI culture; a
                    // missing key yields null, which is returned as the value.
                    default:
                        retVal = Resources.ResourceManager.GetString(_resourceKey);
                        break;
                }
            }
            else
            {
                retVal = Resources.ResourceManager.GetString(_resourceKey);
            }
            return retVal;
        }
     }
}
