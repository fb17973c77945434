using System.Windows;
using System.Windows.Input;

namespace JSD60.UI
{
    public partial class CrossoverCopyDialog : Window
    {
        public CrossoverCopyDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles ApplicationCommands.Close, so any control bound to that command inside the
        /// dialog closes the window.
        /// </summary>
        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
