using System.Windows;
using System.Windows.Input;
using JSD60.DefaultSkin;
using JSD60.DefaultSkin.Views;
using JSD60Lib.Model;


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

        /// <summary>
        /// Copies the source channel's EQ (graphic or parametric, as the Config is set) to every
        /// selected destination other than the source itself.
        /// </summary>
        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            var config = DataContext as Config;
            var source = sourceList.SelectedItem as Channel;
            if (source == null)
                return;

            foreach (Channel dest in destList.SelectedItems)
            {
                if (dest != source)
                    config.CopyEqChnl((int)dest.ChannelId, (int)source.ChannelId);
            }
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
	}
}
