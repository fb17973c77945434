/*
 * A numeric text box for double values with a label, limited by MinValue and MaxValue (0 and 100
 * unless set otherwise). Typed characters are filtered before they reach InputText. The arrow keys
 * and the increment and decrement handlers step the parsed value and clamp it at the limit in that
 * direction. Each text change recolours the box, and leaving the box pulls an out-of-range value
 * back to the nearer limit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JSD60.DefaultSkin.Controls
{
    /// <summary>
    /// Interaction logic for DoubleTextBox.xaml
    /// </summary>
    public partial class DoubleTextBox : UserControl
    {
        /// <summary>
        /// Registered under the name "TextValue" to match its CLR wrapper; the handlers below read
        /// and write InputText.Text, not this property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("TextValue", typeof(string), typeof(DoubleTextBox));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(DoubleTextBox));
        /// <summary>
        /// No default metadata is given, so both limits read 0.0 until the constructor sets them.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(Double), typeof(DoubleTextBox));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(Double), typeof(DoubleTextBox));

        /// <summary>
        /// The Up and Down keys step by smallChange; the increment and decrement handlers step by
        /// largeChange.
        /// </summary>
        const double smallChange = 0.05;
        const double largeChange = 0.1;

        public string TextValue
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public DoubleTextBox()
        {
            this.InitializeComponent();
            // These are local values, and attribute values given where the control is used are
            // applied after construction and replace them.
            MaxValue = 100.0;
            MinValue = 0;
        }

        private void NewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the text out of the box, so a false result from the
            // checker rejects the input.
            e.Handled = (NumericCharChecker(e.Text) == false);
            base.OnPreviewTextInput(e);
        }

        private bool NumericCharChecker(string str)
        {
            // Rules for each character, in order: all input is refused while the box already holds
            // a space; a '.' or '-' is accepted if the box has none yet, and that returns at once
            // without checking later characters; any other non-digit is refused. For example, with
            // "1.5" in the box a second "." falls through to the digit test and is refused.
            foreach (char cha in str)
            {
                if (InputText.Text.IndexOf(' ') != -1)
                    return false;
                else if ((InputText.Text.IndexOf('.') == -1) && (cha == '.'))
                    return true;
                else if ((InputText.Text.IndexOf('-') == -1) && (cha == '-'))
                    return true;
                else if (!char.IsNumber(cha)) 
                    return false;
                else
                    continue;
            }
            return true;
        }

        private void InputTextIncrementValue(object sender, RoutedEventArgs e)
        {
            IncrementValue(largeChange);
        }

        private void InputTextDecreaseValue(object sender, RoutedEventArgs e)
        {
            DecrementValue(largeChange);
        }

        private void InputText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Up) || (e.Key == Key.Down))
            {
                if (e.Key == Key.Up)
                {
                    IncrementValue(smallChange);
                }
                if (e.Key == Key.Down)
                {
                    DecrementValue(smallChange);
                }

                // Handling the key keeps the TextBox from also moving the caret.
                e.Handled = true;
            }
        }

        private void InputText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The assignment raises TextChanged again, and that pass colours the new "0.0".
            if (InputText.Text.Length == 0)
            {
                InputText.Text = "0.0";
                return;
            }

            double number;

            if (double.TryParse(InputText.Text, out number))
            {
                // Values exactly equal to MinValue or MaxValue keep the blue of a value clamped to
                // the limit, but clear the red of an invalid entry.
                if ((number < MinValue) || (number > MaxValue))
                {
                    //The value is outside the allowed range.
                    InputText.Foreground = Brushes.Red;
                    return;
                }
                else if (((number > MinValue) && (number < MaxValue)) || InputText.Foreground == Brushes.Red)
                {
                    //the chosen value is higher
                    //then the minimum and lower then the maximum.
                    InputText.Foreground = Brushes.Black;
                    return;
                }
            }
            else
            {
                    // Text that does not parse, such as a lone "-" or ".", turns red and is left
                    // for the user to correct.
                    InputText.Foreground = Brushes.Red;
            }
        }

        private void InputText_LostFocus(object sender, RoutedEventArgs e)
        {
            double number;
            if (double.TryParse(InputText.Text, out number))
            {
                if (number > MaxValue)
                {
                    //If the value is too high we need to tell the user
                    //that he entered a wrong value.
                    InputText.Foreground = Brushes.Blue;
                    // With MaxValue 100, an entry of 150 becomes "100.00"; the TextChanged this
                    // raises leaves the blue because the value equals the limit.
                    InputText.Text = MaxValue.ToString("0.00");
                }
                if (number < MinValue)
                {
                    //If the value is too low we need to tell the user
                    //that he entered a wrong value.
                    InputText.Foreground = Brushes.Blue;
                    InputText.Text = MinValue.ToString("0.00");
                }
            }
        }

        /// <summary>
        /// Clamps only against MaxValue and leaves unparsable text unchanged; "99.98" plus 0.1
        /// gives 100.08, which is written back as "100.00".
        /// </summary>
        private void IncrementValue(double incBy)
        {
            double number;

            if (double.TryParse(InputText.Text, out number))
            {
                number += incBy;

                if (number > MaxValue)
                {
                    number = MaxValue;
                }

                InputText.Text = number.ToString("0.00");
            }
        }

        /// <summary>
        /// Clamps only against MinValue; with MinValue 0, "0.03" minus 0.05 gives -0.02, which is
        /// written back as "0.00".
        /// </summary>
        private void DecrementValue(double decBy)
        {
            double number;

            if (double.TryParse(InputText.Text, out number))
            {
                number -= decBy;

                if (number < MinValue)
                {
                    number = MinValue;
                }
                InputText.Text = number.ToString("0.00");
            }
        }
    }
}
