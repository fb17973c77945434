using System.Windows;
using System.Windows.Input;
using JSD60Lib.Model;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for AdjustHeadroomDialog.xaml
    /// </summary>
    public partial class AdjustHeadroomDialog : Window
    {
        /// <summary>
        /// Hosts DlgAdjustHeadroom on the given Config; the headroom changes as it is edited.
        /// </summary>
        public AdjustHeadroomDialog(Config config)
        {
            InitializeComponent();
            DataContext = config;
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
