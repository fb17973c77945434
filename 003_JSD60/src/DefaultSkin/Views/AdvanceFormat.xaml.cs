/*
 * Code-behind for a view holding InputSourceListBox; when the mouse enters the list or its
 * selection changes, the list's items view is refreshed so every displayed item is read again from
 * its source.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JSD60.DefaultSkin;
using JSD60.DefaultSkin.Views;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for AdvanceFormat.xaml
    /// </summary>
    public partial class AdvanceFormat : UserControl
    {
        public AdvanceFormat()
        {
            InitializeComponent();
        }

        private void InputSourceListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            InputSourceListBox.Items.Refresh();
        }

        private void InputSourceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InputSourceListBox.Items.Refresh();
        }

    }
}
