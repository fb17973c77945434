using Xunit;

namespace JSD60.Tests
{
    public class MainProgramTranslationTests
    {
        // The chosen language picks the main program's satellite (Properties/Resources.<culture>.resx)
        // through the markup extension the windows use for their texts.
        [Theory]
        [InlineData("de-DE", "Datei öffnen", "Ein Fehler ist aufgetreten: {0}")]
        [InlineData("es-ES", "Abrir archivo", "Se produjo un error: {0}")]
        [InlineData("fr-FR", "Ouvrir un fichier", "Une erreur s'est produite : {0}")]
        public void ChosenLanguageGivesTheTranslatedTexts(string culture, string openFile, string errorMessage)
        {
            AppSettings.selectedLanguage = culture;
            Assert.Equal(openFile, new ResourceStringExtension("OpenFile").ProvideValue(null));
            Assert.Equal(errorMessage, new ResourceStringExtension("ErrorMsg_AnErrorOcurred").ProvideValue(null));
        }
    }
}
