using System.Windows;
using System.Windows.Input;
using JSD60Lib.Model;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for ManageAuditoriums.xaml
    /// </summary>
    public partial class ManageAuditoriums
    {
        /// <summary>
        /// Has no state of its own, so the only behaviour shown is closing on the shared close
        /// command.
        /// </summary>
        public ManageAuditoriums()
        {
            InitializeComponent();
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds a new auditorium with no group and selects it so it can be renamed at once.
        /// </summary>
        private void AddAuditorium_Click(object sender, RoutedEventArgs e)
        {
            var auditorium = new Auditorium(Properties.Resources.NewAuditoriumScreen, null);
            JSDDataSource.Instance.Auditoriums.Add(auditorium);
            auditoriumList.SelectedItem = auditorium;
        }

        /// <summary>
        /// Removes the selected auditorium after the user confirms; a connected one is
        /// disconnected first. The overview entry is never removed.
        /// </summary>
        private void RemoveAuditorium_Click(object sender, RoutedEventArgs e)
        {
            var auditorium = auditoriumList.SelectedItem as Auditorium;
            if (auditorium == null || auditorium.Id == Auditorium.OverviewId)
                return;

            if (MessageBox.Show(Properties.Resources.PromptDeleteAuditorium, Properties.Resources.PromptDeleteAuditoriumCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                if (auditorium.Connection.Connected)
                    auditorium.Connection.Disconnect();
                JSDDataSource.Instance.Auditoriums.Remove(auditorium);
            }
        }
    }
}
