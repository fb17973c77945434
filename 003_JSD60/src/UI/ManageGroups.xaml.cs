using System.Windows.Input;
using JSD60Lib.Model;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for ManageGroups.xaml
    /// </summary>
    public partial class ManageGroups
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageGroups"/> class.
        /// </summary>
        public ManageGroups()
        {
            // Builds the group-management window from its XAML.
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Handles the Executed event of the CloseDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes this window when the CloseDialog routed command reaches it.
            Close();
        }
        #endregion Methods
    }
}
