using System.Windows.Controls;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for Filters.xaml
    /// </summary>
    public partial class Filters : UserControl
    {
        /// <summary>
        /// All content is defined in Filters.xaml; there is no code-behind logic.
        /// </summary>
        public Filters()
        {
            InitializeComponent();
        }
    }
}
