/*
 * User control whose code-behind only loads its compiled XAML in the constructor and keeps no
 * fields or handlers of its own.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using JSD60.DefaultSkin.Controls;
using JSD60.Properties;
using JSD60Lib.Model;
using Application = System.Windows.Application;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for Logging.xaml
    /// </summary>
    public partial class Logging : UserControl
    {
        public Logging()
        {
            InitializeComponent();
        }
    }
}
