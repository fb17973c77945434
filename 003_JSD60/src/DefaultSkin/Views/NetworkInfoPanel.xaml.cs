/*
 * Code-behind for the network information panel; it only loads its XAML layout and adds no logic
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for NetworkInfoPanel.xaml
    /// </summary>
    public partial class NetworkInfoPanel : UserControl
    {
        public NetworkInfoPanel()
        {
            InitializeComponent();
        }
    }
}
