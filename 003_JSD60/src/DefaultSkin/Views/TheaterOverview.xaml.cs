using System.Windows.Controls;

namespace JSD60.DefaultSkin.Views
{
   /// <summary>
    /// Interaction logic for TheaterOverview.xaml
    /// </summary>
    public partial class TheaterOverview : UserControl
    {
        /// <summary>
        /// Layout is defined entirely in XAML.
        /// </summary>
        public TheaterOverview()
        {
            InitializeComponent();
        }
    }
}
