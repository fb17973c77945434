using System.Windows;
using System.Windows.Input;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for FilterCopyDialog.xaml
    /// </summary>
    public partial class FilterCopyDialog : Window
    {
        /// <summary>
        /// Hosts DlgFilterCopy, which reads the Config given as DataContext.
        /// </summary>
        public FilterCopyDialog()
        {
            InitializeComponent();
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
