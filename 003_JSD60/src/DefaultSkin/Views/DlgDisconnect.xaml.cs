/*
 * Asks how to leave a connected unit and acts on the Auditorium in DataContext. Yes saves unit
 * settings, first running an SD card backup when the box is checked, which it is each time the
 * dialog loads. No turns off bypass and status polling and disconnects. Each button closes through
 * the CloseDialog command.
 */
using System.Windows;
using System.Windows.Controls;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgDisconnect.xaml
    /// </summary>
    public partial class DlgDisconnect : UserControl
    {
        public DlgDisconnect()
        {
            InitializeComponent();
        }

        private void DlgDisconnet_Loaded(object sender, RoutedEventArgs e)
        {
            this.SaveToSD_CheckBox.IsChecked = true;
        }

        private void yes_Click(object sender, RoutedEventArgs e)
        {
            // The DataContext must be an Auditorium. Any other value gives null, and the next
            // member access throws.
            Auditorium auditorium = this.DataContext as Auditorium;

            if (this.SaveToSD_CheckBox.IsChecked == true)
            {
                //  Save to SDCard when disconnect true
                auditorium.Config.BackupToSDCard();
                // Called between starting the backup and saving settings, so the save comes after
                // the backup.
                auditorium.Config.BackupWaitToComplete();

                auditorium.Config.SaveUnitSettings(true, true);
            }
            else
            {
                auditorium.Config.SaveUnitSettings(true, false);
            }

            Commands.CloseDialog.Execute(null, this);
        }

        private void no_Click(object sender, RoutedEventArgs e)
        {
            Auditorium auditorium = this.DataContext as Auditorium;

            // Bypass and polling are switched off before Disconnect is called.
            auditorium.UnitControl.Bypass = false;
            auditorium.Connection.PollStatus = false;
            auditorium.Connection.Disconnect();

            Commands.CloseDialog.Execute(null, this);
        }

        private void remain_Click(object sender, RoutedEventArgs e)
        {
            Commands.CloseDialog.Execute(null, this);
        }
    }
}
