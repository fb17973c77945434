/*
 * Window for setting date and time that loads its XAML layout and closes itself when its
 * CloseDialog command handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace JSD60.UI
{
	/// <summary>
    /// Interaction logic for SetDateTimeDialog.xaml
	/// </summary>
    public partial class SetDateTimeDialog : Window
    {
        public SetDateTimeDialog()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Executed handler for the routed command; it closes this window.
        /// </summary>
        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
