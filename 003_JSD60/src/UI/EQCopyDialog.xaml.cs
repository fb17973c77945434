using System.Windows;
using System.Windows.Input;
using JSD60.DefaultSkin;
using JSD60.DefaultSkin.Views;


namespace JSD60.UI
{
	/// <summary>
	/// Interaction logic for EQCopyDialog.xaml
	/// </summary>
	public partial class EqCopyDialog
	{
		/// <summary>
		/// No state of its own; the shared close command simply closes the window.
		/// </summary>
		public EqCopyDialog()
		{
			this.InitializeComponent();
		}

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
	}
}
