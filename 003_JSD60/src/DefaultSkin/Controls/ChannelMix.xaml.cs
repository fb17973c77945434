/*
 * Checks channel mix entries as whole numbers from -100 to 100 inclusive. It also selects a text
 * box's whole content when it gets focus, so typing replaces the old value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace JSD60.DefaultSkin.Controls
{
    public class ChannelMixValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null here and is rejected the same way as an
            // empty entry.
            string str = value as string;
            if (String.IsNullOrEmpty(str))
                return new ValidationResult(false, "Enter numeric value!");
          else
            {
                int newValue;
                // Text with a decimal point, such as "12.5", or a number outside the Int32 range
                // fails to parse and is reported as not a number.
                if (Int32.TryParse(str, out newValue))
                {
                    // Both bounds are inclusive: 100 and -100 pass, while 101 gets the too-large
                    // message.
                    if (newValue > 100)
                    {
                        return new ValidationResult(false, "Value too large > 100");
                    }
                    else if (newValue < -100)
                    {
                        return new ValidationResult(false, "Value too low < -100");
                    }
                    else
                    {
                        return new ValidationResult(true, "Enter a value.");
                    }
                }
                else
                {
                    return new ValidationResult(false, "Not a number!");
                }
            }
        }
    }

    public partial class ChannelMix : UserControl
    {


        public ChannelMix()
        {
            InitializeComponent();
        }


        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus events can arrive routed from any child element, so OriginalSource is checked
            // and only a TextBox is acted on.
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }

    }
}
