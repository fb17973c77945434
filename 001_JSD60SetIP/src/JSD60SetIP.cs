/*
 * Provides WPF input checks and localized text for a XAML user interface. Two validation rules
 * check a typed serial number and host name, and a converter joins a collection of validation
 * errors into one string for display. A markup extension resolves a resource key to a string,
 * choosing between satellite resource assemblies by the static AppSettings.selectedLanguage value.
 * That value is read on every lookup, so it must be set before the XAML that uses the extension is
 * loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Resources;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using JSD60SetIP.Properties;

namespace JSD60SetIP
{
    /// <summary>
    /// Generates a string with validation error messages.
    /// </summary>
    public class ErrorToMessageConverter : IValueConverter
    {
        /// <summary>
        /// Provides error message strings.
        /// </summary>
        /// <param name="value">Object, list.</param>
        /// <returns>String object containing errors.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When value is null or not a ReadOnlyCollection<ValidationError>, the builder stays
            // empty and an empty string is returned.
            StringBuilder builder = new StringBuilder();

            ReadOnlyCollection<ValidationError> errors = value as ReadOnlyCollection<ValidationError>;
            if (errors != null)
            {
                // Errors with null ErrorContent are skipped. AppendLine puts each message on its
                // own line, so two errors "A" and "B" yield "A", newline, "B", newline, with a
                // trailing line break.
                foreach (ValidationError error in errors.Where(e => e.ErrorContent != null))
                {
                    builder.AppendLine(error.ErrorContent.ToString());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, so a binding that writes back through it throws.
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Serial Number Validation Rule
    /// </summary>
    class SerialNumberValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates rule.
        /// </summary>
        /// <param name="value">Object value to validate.</param>
        /// <returns>A ValidationResult object.</returns>
        public override ValidationResult
            Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null and gets the same message as an empty
            // entry.
            string name = value as string;

            if (string.IsNullOrEmpty(name))
            {
                return new ValidationResult(false, "Please enter a Serial Number.");
            }
            // The checks run in a fixed order and the first failure wins. For example, "12 34"
            // gets the space message, not the numeric one.
            if ( name.Length > 15)
            {
                return new ValidationResult(false, "Serial number exceeds maximum of 15 characters.");
            }
            // Only the plain space character is looked for here; any position counts.
            int IndexOfSpace = name.LastIndexOf(' ');
            if (IndexOfSpace >= 0)
            {
                return new ValidationResult(false, "No spaces are allowed in name.");
            }

            try
            {
                // The parsed number is discarded; the call only tests parsing. The accepted range
                // is 0 to 4294967295. "4294967296" passes the 15-character limit but overflows,
                // and "-5" also overflows, so both get "Value too large."
                Convert.ToUInt32(name);
            }
            catch (OverflowException)
            {
                return new ValidationResult(false, "Value too large.");
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value must be numerical.");
            }

            // A valid result carries no error content, so the converter above skips it.
            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Host Name Validation Rule
    /// </summary>
    class HostNameValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates a Host name.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <returns>A ValidationResult object.</returns>
        public override ValidationResult
            Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Host names get the same empty, length and space checks as serial numbers, without a
            // numeric check. Any other text of up to 15 characters, such as "PLC-01", passes.
            string name = value as string;

            if (string.IsNullOrEmpty(name))
            {
                return new ValidationResult(false, "Please enter a Host Name.");
            }
            if ( name.Length > 15)
            {
                return new ValidationResult(false, "Name exceeds maximum of 15 characters.");
            }
            int IndexOfSpace = name.LastIndexOf(' ');
            if (IndexOfSpace >= 0)
            {
                return new ValidationResult(false, "No spaces are allowed in name.");
            }
            return new ValidationResult(true, null);
        }
    }


    public class ResourceStringExtension : MarkupExtension
    {
        /// <summary>
        /// Set once from the XAML argument and used as the lookup key in every branch.
        /// </summary>
        private readonly string _resourceKey;

        /// <summary>
        /// Resource String Extension.
        /// </summary>
        public ResourceStringExtension(string resourceKey)
        {
            _resourceKey = resourceKey;
        }

        /// <summary>
        /// Provides resource value.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string Result = "";

            // A null language falls back to the default resources, the same as an unrecognized
            // language.
            if (AppSettings.selectedLanguage != null)
            {
                switch (AppSettings.selectedLanguage)
                {
                    case "de-DE":
                        // The satellite is loaded from the program's own folder, whatever the
                        // working directory. The base name must match the resource name inside the
                        // satellite assembly exactly, or lookups fail.
                        var assemblyGerman = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "de-DE", "JSD60SetIP.resources.dll"));
                        // The culture code is part of the resource base name, so this name changes
                        // with each language.
                        var rmGerman = new ResourceManager("JSD60SetIP.Properties.Resource.de-DE", assemblyGerman);
                        Result = rmGerman.GetString(_resourceKey);
                        break;

                    case "es-ES":
                        // Assembly.LoadFrom throws if the satellite file is missing from the es-ES
                        // folder; the same holds for the other languages.
                        var assemblySpanish = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "es-ES", "JSD60SetIP.resources.dll"));
                        var rmSpanish = new ResourceManager("JSD60SetIP.Properties.Resource.es-ES", assemblySpanish);
                        Result = rmSpanish.GetString(_resourceKey);
                        break;

                    case "fr-FR":
                        var assemblyFrench = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fr-FR", "JSD60SetIP.resources.dll"));
                        var rmFrench = new ResourceManager("JSD60SetIP.Properties.Resource.fr-FR", assemblyFrench);
                        Result = rmFrench.GetString(_resourceKey);
                        break;

                    // Any language other than the three listed, such as "en-US", uses the
                    // application's default resources.
                    default:
                        Result = Resources.ResourceManager.GetString(_resourceKey);
                        break;
                }
            }
            else
            {
                Result = Resources.ResourceManager.GetString(_resourceKey);
            }
            // ResourceManager.GetString returns null for an unknown key, so the result can be
            // null.
            return Result;
        }
    }
}
