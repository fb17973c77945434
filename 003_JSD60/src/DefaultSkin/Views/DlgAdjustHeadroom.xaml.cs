/*
 * Code-behind for the headroom adjustment view; it only loads the XAML layout and adds no logic
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgAdjustHeadroom.xaml
    /// </summary>
    public partial class DlgAdjustHeadroom : UserControl
    {
        public DlgAdjustHeadroom()
        {
            InitializeComponent();
        }
    }
}
