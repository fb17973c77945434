/*
 * User control whose code-behind does nothing beyond loading its compiled XAML through
 * InitializeComponent in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using JSD60.DefaultSkin.Controls;
using JSD60.Properties;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for AuditoriumSummary.xaml
    /// </summary>
    public partial class AuditoriumSummary : UserControl
    {
        public AuditoriumSummary()
        {
            InitializeComponent();
        }
    }
}
