/*
 * Loads each culture's library satellite assembly from its culture subfolder of the test output
 * and checks that it serves the translated connection text for that culture.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace JSD60.Tests
{
    public class LibraryTranslationTests
    {
        // The satellite and base name that JSDDataSource.SetLangauge loads for each language.
        [Theory]
        [InlineData("de-DE", "Mit Netzwerkgerät {0} verbunden")]
        [InlineData("es-ES", "Conectado al dispositivo de red {0}")]
        [InlineData("fr-FR", "Connecté au périphérique réseau {0}")]
        public void SatelliteServesTranslatedStringsUnderTheNameSetLanguageAsksFor(string culture, string text)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, culture, "JSD60Lib.resources.dll"));
            // The base name has the culture appended. A null from GetString means no table under
            // that name holds the key, and the equality check fails.
            ResourceManager resourceManager = new ResourceManager("JSD60Lib.Properties.Resource." + culture, assembly);
            Assert.Equal(text, resourceManager.GetString("ConnectNetDeviceSuccess"));
        }
    }
}
