using System.Windows.Input;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for ManageAuditoriums.xaml
    /// </summary>
    public partial class ManageAuditoriums
    {
        /// <summary>
        /// Has no state of its own, so the only behaviour shown is closing on the shared close
        /// command.
        /// </summary>
        public ManageAuditoriums()
        {
            InitializeComponent();
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
