/*
 * Tests the IP-setting program's host name and serial number validation rules, its converter that
 * joins validation errors, and its language lookup. That program's assembly is referenced under
 * the SetIP alias because the main program has types of the same names, such as JSD60.AppSettings
 * and ResourceStringExtension. The SetIP:: prefix picks that program's copies.
 */
extern alias SetIP;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using SetIP::JSD60SetIP;
using Xunit;

namespace JSD60.Tests
{
    public class SetIPTests
    {
        /// <summary>
        /// Host names are required, at most 15 characters long and free of spaces. A null message
        /// marks the valid case.
        /// </summary>
        [Theory]
        [InlineData("", "Please enter a Host Name.")]
        [InlineData("ABCDEFGHIJKLMNOP", "Name exceeds maximum of 15 characters.")]
        [InlineData("JSD 60", "No spaces are allowed in name.")]
        [InlineData("JSD60-LOBBY", null)]
        public void HostNameValidationRule_ChecksName(string name, string message)
        {
            ValidationResult result = new HostNameValidationRule().Validate(name, CultureInfo.InvariantCulture);

            Assert.Equal(message == null, result.IsValid);
            Assert.Equal(message, result.ErrorContent);
        }

        /// <summary>
        /// A 16-digit serial is reported for its length, not its value. 4294967296, which is 2^32,
        /// passes the digit check but fails as too large. A leading zero, as in 012345, is still
        /// valid.
        /// </summary>
        [Theory]
        [InlineData("", "Please enter a Serial Number.")]
        [InlineData("1234567890123456", "Serial number exceeds maximum of 15 characters.")]
        [InlineData("12 345", "No spaces are allowed in name.")]
        [InlineData("12A45", "Value must be numerical.")]
        [InlineData("4294967296", "Value too large.")]
        [InlineData("012345", null)]
        public void SerialNumberValidationRule_ChecksSerial(string serial, string message)
        {
            ValidationResult result = new SerialNumberValidationRule().Validate(serial, CultureInfo.InvariantCulture);

            Assert.Equal(message == null, result.IsValid);
            Assert.Equal(message, result.ErrorContent);
        }

        /// <summary>
        /// The entry with null content adds nothing. Every message, the last included, is followed
        /// by a line break. Input that is not an error collection gives an empty string.
        /// </summary>
        [Fact]
        public void ErrorToMessageConverter_PutsEachMessageOnItsOwnLine()
        {
            HostNameValidationRule rule = new HostNameValidationRule();
            ReadOnlyCollection<ValidationError> errors = new ReadOnlyCollection<ValidationError>(new List<ValidationError>
            {
                new ValidationError(rule, "binding", "First error.", null),
                new ValidationError(rule, "binding", null, null),
                new ValidationError(rule, "binding", "Second error.", null),
            });
            ErrorToMessageConverter converter = new ErrorToMessageConverter();

            Assert.Equal("First error." + System.Environment.NewLine + "Second error." + System.Environment.NewLine,
                converter.Convert(errors, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("", converter.Convert("not errors", typeof(string), null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The working directory is moved to the temp folder, so the German text can only come from
        /// files found beside the program. The finally block restores the directory and clears the
        /// language for other tests.
        /// </summary>
        [Fact]
        public void ChosenLanguageIsReadFromTheProgramFolderWhateverTheWorkingDirectory()
        {
            string workingDirectory = Directory.GetCurrentDirectory();
            SetIP::JSD60.AppSettings.selectedLanguage = "de-DE";
            try
            {
                Directory.SetCurrentDirectory(Path.GetTempPath());
                Assert.Equal("Hinzufügen", new SetIP::JSD60SetIP.ResourceStringExtension("Add").ProvideValue(null));
            }
            finally
            {
                Directory.SetCurrentDirectory(workingDirectory);
                SetIP::JSD60.AppSettings.selectedLanguage = null;
            }
        }
    }
}
