using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JSD60Lib.Model;

#pragma warning disable 1591

namespace JSD60.DefaultSkin.Controls {
    /// <summary>
    /// Interaction logic for OutputCluster.xaml
    /// </summary>
    public partial class OutputCluster : UserControl {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(OutputCluster));

        /// <summary>
        /// Output label
        /// </summary>
        public string Label {
            get {
                return (string)GetValue(LabelProperty);
            }
            set {
                SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OutputCluster() {
            InitializeComponent();
        }

        /// <summary>
        /// Align the slider to the closest half step when changed with cursor or arrow keys
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderValueChange(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Snaps the value to the nearest half step, e.g. 3.2 becomes 3.0, 3.6 becomes 3.5 and
            // 3.9 becomes 4.0.
            double newValue = e.NewValue;
            // Truncate rounds toward zero, so the fraction keeps the sign of the value and
            // negative gains are handled by the mirrored branch below.
            double newIntegerPart = System.Math.Truncate(newValue);
            double newFractionPart = newValue - newIntegerPart;

            // Exact half steps are left as they are, so writing the snapped value back does not
            // change it again.
            if(newFractionPart != 0.5 && newFractionPart != -0.5) {
                if(newFractionPart > 0) {
                    if(newFractionPart < 0.3) {
                        newFractionPart = 0.0;
                    } else if(newFractionPart < 0.8) {
                        newFractionPart = 0.5;
                    } else {
                        // A fraction of 1.0 carries into the next whole step, e.g. 2.85 becomes
                        // 3.0.
                        newFractionPart = 1.0;
                    }
                } else // negative
                  {
                    if(newFractionPart > -0.3) {
                        newFractionPart = 0.0;
                    } else if(newFractionPart > -0.8) {
                        newFractionPart = -0.5;
                    } else {
                        // Mirrors the positive case, e.g. -2.85 becomes -3.0 and -2.6 becomes
                        // -2.5.
                        newFractionPart = -1.0;
                    }
                }
            }

            // Setting the value raises this handler again, but a snapped value passes through
            // unchanged, which ends the recursion.
            gain.Value = newIntegerPart + newFractionPart;
        }

        /// <summary>
        /// Move cluster focus after slider arrow key press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gainPreviewKeyDown(object sender, KeyEventArgs e) {
            // Assumes the focused element is a FrameworkElement; fe is dereferenced below without
            // a check.
            FrameworkElement fe = Keyboard.FocusedElement as FrameworkElement;

            if((e.Key == Key.Left) || (e.Key == Key.Right)) {
                bool moved = false;
                if(e.Key == Key.Left) {
                    moved = fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                }

                if(e.Key == Key.Right) {
                    moved = fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                }

                // The active generator channel follows focus only when focus actually moved, so at
                // the first or last channel it stays put.
                if(moved) {
                    ChangeActiveGeneratorChannel();
                }

                // Marks the key handled so the slider does not also step its value on Left or
                // Right.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set focus when info cluster channel generator is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void generatorChecked(object sender, RoutedEventArgs e) {
            gain.Focus();
        }

        /// <summary>
        /// Make the channel of the focused element the active generator channel
        /// </summary>
        private void ChangeActiveGeneratorChannel() {
            FrameworkElement fe = Keyboard.FocusedElement as FrameworkElement;
            // Only focused elements bound to a Channel change the generator channel; any other
            // DataContext is ignored.
            Channel dataContext = fe.DataContext as Channel;
            if(dataContext != null) {
                dataContext.Auditorium.Config.ChannelsCol.ChangeActiveGeneratorChannel(dataContext);
            }
        }

        /// <summary>
        /// Point the meter at this channel's entry of the unit's output levels (the first nine are the outputs)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OutputCluster_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            Channel channel = e.NewValue as Channel;
            if(channel != null) {
                level.SetBinding(VuControl.ValueProperty, "Auditorium.UnitControl.OutputLevels[" + (int)channel.ChannelId + "]");
            }
        }

        /// <summary>
        /// Strip tab, pipe and slash characters from the comment text box and update its binding source
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Filter_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox textBox = (TextBox)sender;
            // Replacing Text resets the caret, so its position is restored afterwards.
            int carretpos = textBox.SelectionStart;
            // Removes tab, pipe and slash characters from the comment.
            textBox.Text = System.Text.RegularExpressions.Regex.Replace(textBox.Text, "[\t|/]", "");
            textBox.SelectionStart = carretpos;
            var binding = textBox.GetBindingExpression(TextBox.TextProperty);
            // Pushes the filtered text to the source at once instead of waiting for the binding's
            // own update trigger.
            binding.UpdateSource();
        }
    }
}

#pragma warning restore 1591
