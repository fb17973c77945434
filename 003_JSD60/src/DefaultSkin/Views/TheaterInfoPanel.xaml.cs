using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JSD60.Properties;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    ///   Interaction logic for TheaterInfoPanel.xaml
    /// </summary>
    public partial class TheaterInfoPanel
    {
        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="TheaterInfoPanel" /> class.
        /// </summary>
        public TheaterInfoPanel()
        {
            // Builds the theater-info panel from its XAML.
            InitializeComponent();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Updates textbox when Filter characters for text fields are entered
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox updateTB = (TextBox)sender;
            // The caret position is saved because assigning Text moves the caret to the start.
            int cursorpos = updateTB.SelectionStart;
            // Removes tabs, pipes and forward slashes; the pipe inside the class is a literal
            // character, not alternation. Setting Text raises TextChanged again, which then finds
            // nothing to remove.
            updateTB.Text = Regex.Replace(updateTB.Text, "[\t|/]", "");
            // If characters were removed, the saved position can sit past the end; TextBox clamps
            // it to the text length.
            updateTB.SelectionStart = cursorpos;

            BindingExpression edit = updateTB.GetBindingExpression(TextBox.TextProperty);
            // Pushes the filtered text to the source at once instead of waiting for the binding's
            // own update trigger.
            edit.UpdateSource();
        }

        /// <summary>
        /// Updates textbox when Filter characters for numeric fields are entered
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void FilterNumeric_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox updateTB = (TextBox)sender;
            int cursorpos = updateTB.SelectionStart;
            // Keeps only digits and strips leading zeros, so "0a07" becomes "7" and "000" becomes
            // an empty string.
            updateTB.Text = Regex.Replace(updateTB.Text, @"[^0-9]", "").TrimStart('0');
            updateTB.SelectionStart = cursorpos;

            BindingExpression edit = updateTB.GetBindingExpression(TextBox.TextProperty);
            edit.UpdateSource();
        }
        #endregion Events
    }
}
