/*
 * Commits edits in two data grids, output assignment and monitor slot assignment, after 2.5
 * seconds without cell activity. Starting an edit sets that grid's flag and restarts a one-shot
 * timer, moving between cells restarts it, and ending the edit clears the flag and stops the
 * timer. Each timer fires on a thread-pool thread, so its callback queues the commit on the UI
 * dispatcher, and the commit runs only if the flag is still set.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for BLUlinkSettings.xaml
    /// </summary>
    public partial class BLUlinkSettings : UserControl
    {
        /// <summary>
        /// One-shot countdown for the output grid. It stays null until the view first loads.
        /// </summary>
        private Timer OutPutAssignmentValueTimer;
        /// <summary>
        /// Idle time in milliseconds before an open edit is committed; both timers use it.
        /// </summary>
        private double valueTimeout = 2500;
        private Timer MonitorSlotAssignmentValueTimer;
        /// <summary>
        /// Set when a grid edit begins and cleared when it ends. A timer commits its grid only
        /// while this flag is true.
        /// </summary>
        bool OutputAssignment_InEditMode;
        bool MonitorSlotAssignment_InEditMode;

        public BLUlinkSettings()
        {
            InitializeComponent();
        }

        private void BLUlinkSettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Timers are created on the first Loaded and reused when the view loads again, so edit
            // handlers firing before that must check for null.
            if (OutPutAssignmentValueTimer != null)
                return;
            OutPutAssignmentValueTimer = new Timer(valueTimeout);
            OutPutAssignmentValueTimer.Elapsed += new ElapsedEventHandler(OutputAssignmentValue_TimerCallback);
            // With AutoReset off, each Start fires once, so an idle edit is committed once rather
            // than every 2.5 seconds.
            OutPutAssignmentValueTimer.AutoReset = false;


            MonitorSlotAssignmentValueTimer = new Timer(valueTimeout);
            MonitorSlotAssignmentValueTimer.Elapsed += new ElapsedEventHandler(MonitorSlotAssignmentValue_TimerCallback);
            MonitorSlotAssignmentValueTimer.AutoReset = false;
        }




        protected void OutputAssignmentValue_TimerCallback(object sender, ElapsedEventArgs e)
        {
            // The grid may be touched only on the UI thread, so the commit is queued on the
            // dispatcher instead of run here.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new Action(() =>
                                                                      { OutPutAssignmentValue_CheckTimeToCommitEdit(); }));
        }


        protected void OutPutAssignmentValue_CheckTimeToCommitEdit()
        {
            // The edit may have ended between the timer firing and this queued call running. The
            // flag check stops a commit in that case.
            if (OutputAssignment_InEditMode == true)
            {
                // CommitEdit raises CellEditEnding, whose handler clears the flag and stops the
                // timer.
                OutputAssignmentDataGrid.CommitEdit();

            }
        }


        private void OutputAssignmentDataGrid_BeginningEdit(object sender,
                                                            System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            OutputAssignment_InEditMode = true;
            if (OutPutAssignmentValueTimer != null)
            {
                // Stop followed by Start restarts the countdown from the full 2500 ms.
                OutPutAssignmentValueTimer.Stop();
                OutPutAssignmentValueTimer.Start();
            }
        }

        private void OutputAssignmentDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (OutPutAssignmentValueTimer != null)
            {
                // A cell move extends the countdown only while an edit is open; otherwise the
                // timer stays stopped.
                if (OutputAssignment_InEditMode == true)
                {
                    OutPutAssignmentValueTimer.Stop();
                    OutPutAssignmentValueTimer.Start(); 
              
                }
            }
        }

        private void OutputAssignmentDataGrid_CellEditEnding(object sender,
                                                             System.Windows.Controls.
                                                                 DataGridCellEditEndingEventArgs e)
        {
            if (sender == null)
                return;

            try
            {
                var dataGrid = sender as System.Windows.Controls.DataGrid;

                // The flag is cleared and the timer stopped only when the sender is a DataGrid
                // with a current item. Otherwise both stay as they were and the countdown can
                // still commit.
                if (dataGrid != null)
                    if (dataGrid.CurrentItem != null)
                        if (OutputAssignment_InEditMode == true)
                        {
                           OutputAssignment_InEditMode = false;
                            OutPutAssignmentValueTimer.Stop();
                        }
            }
            catch
            {
            }
        }


        protected void MonitorSlotAssignmentValue_TimerCallback(object sender, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new Action(() =>
                                                                      { MonitorSlotAssignmentValue_CheckTimeToCommitEdit(); }));
        }

        protected void MonitorSlotAssignmentValue_CheckTimeToCommitEdit()
        {
            if (MonitorSlotAssignment_InEditMode == true)
            {
                MonitorSlotAssignmentDataGrid.CommitEdit();
               
            }
        }


        private void MonitorSlotAssignmentDataGrid_BeginningEdit(object sender,
                                                                 System.Windows.Controls.
                                                                     DataGridBeginningEditEventArgs e)
        {
            // Only the Slot column starts the countdown.
            if (e.Column.Header.ToString() == "Slot")
            {
                MonitorSlotAssignment_InEditMode = true;
                if (MonitorSlotAssignmentValueTimer != null)
                {
                    MonitorSlotAssignmentValueTimer.Stop();
                    MonitorSlotAssignmentValueTimer.Start();
                }
            }
            else
            {
                // An edit in any other column sets the flag but stops the timer, so that edit
                // waits for the user to end it.
                MonitorSlotAssignment_InEditMode = true;
                if (MonitorSlotAssignmentValueTimer != null)
                {
                    MonitorSlotAssignmentValueTimer.Stop();
                }
            }
        }

        private void MonitorSlotAssignmentDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (MonitorSlotAssignmentValueTimer != null)
            {
                // Unlike the output grid, a cell change here restarts the timer even when no edit
                // is open. The callback then finds the flag false and does nothing.
                MonitorSlotAssignmentValueTimer.Stop();
                MonitorSlotAssignmentValueTimer.Start();
            }
        }

        private void MonitorSlotAssignmentDataGrid_CellEditEnding(object sender,
                                                                  System.Windows.Controls.
                                                                      DataGridCellEditEndingEventArgs e)
        {
            if (sender == null)
                return;

            try
            {
                var dataGrid = sender as System.Windows.Controls.DataGrid;
                if (dataGrid != null)
                    if (dataGrid.CurrentItem != null)
                        if (MonitorSlotAssignment_InEditMode == true)
                        {
                            MonitorSlotAssignment_InEditMode = false;
                            // Stops the monitor slot countdown so it cannot commit an edit that
                            // has already ended.
                            MonitorSlotAssignmentValueTimer.Stop();
                            // Regenerates MonitorSelectList's item view once the slot edit ends.
                            MonitorSelectList.Items.Refresh();
                        }
            }
            catch
            {
            }
        }
    }
}
