/*
 * A window that closes itself whenever the routed command bound to CloseDialog_Executed runs.
 */
using System.Windows;
using System.Windows.Input;

namespace JSD60.UI
{
	/// <summary>
	/// Interaction logic for DisconnectDialog.xaml
	/// </summary>
	public partial class DisconnectDialog : Window
	{
		public DisconnectDialog()
		{
			InitializeComponent();
		}

	    private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
	    {
		    this.Close();
	    }
	}
}
