/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgAdvancedComm.xaml
    /// </summary>
    public partial class DlgAdvancedComm : UserControl
    {
        public DlgAdvancedComm()
        {
            InitializeComponent() ;
        }
    }
}
