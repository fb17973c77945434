/*
 * Code-behind for the TOBar view; it only loads its XAML layout and adds no logic here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for TOBar.xaml
    /// </summary>
    public partial class TOBar : UserControl
    {
        public TOBar()
        {
            InitializeComponent();
        }
    }
}
