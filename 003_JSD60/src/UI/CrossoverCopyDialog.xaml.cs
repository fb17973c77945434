/*
 * A dialog that copies crossover settings from the crossover picked in sourceList to those picked
 * in destList, through the Config held in its DataContext.
 */
using System.Windows;
using System.Windows.Input;
using JSD60Lib.Model;

namespace JSD60.UI
{
    public partial class CrossoverCopyDialog : Window
    {
        public CrossoverCopyDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the source crossover's bands to every selected destination other than the source
        /// itself.
        /// </summary>
        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            var config = DataContext as Config;
            var source = sourceList.SelectedItem as Crossover;
            if (source == null)
                return;

            // Nothing is copied if no source or no destination is selected; each other destination
            // gets one CrossoverCopy call, by channel name.
            foreach (Crossover dest in destList.SelectedItems)
            {
                if (dest != source)
                    config.CrossoverCopy(source.ChannelName, dest.ChannelName);
            }
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
