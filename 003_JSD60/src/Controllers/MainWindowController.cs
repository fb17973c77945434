/*
 * Holds the main window's command logic. Each command is a CanExecute property that decides
 * whether the command is enabled, paired with an Executed method that acts on the currently
 * selected auditorium. The constructor subscribes to the shared data source's auditorium view, so
 * _auditorium follows that view's current item, and then moves to the first item. Commands open
 * owned modal dialogs, run file dialogs for configs, mic libraries, curves and logs, or call into
 * the selected auditorium's config, connection, unit control, log and status objects. When the
 * window closes, the controller saves the data source, clears bypass on and disconnects each
 * connected auditorium, and then destroys the data source.
 */
using System;
using System.Windows;
using JSD60Lib.Model;
using JSD60.Properties;
using JSD60Lib;
using JSD60.UI;
using System.Windows.Data;

namespace JSD60.Controllers
{
    class MainWindowController
    {
        #region Variables

        /// <summary>
        /// The window used as Owner for every modal dialog and as parent for the file dialogs; its
        /// Closed event starts the shutdown sequence in OnMainWindowClosed.
        /// </summary>
        readonly Window1 _mainWindow;

        /// <summary>
        /// Default view of the shared auditorium collection; its current item is the selection that
        /// every command acts on.
        /// </summary>
        readonly ListCollectionView _auditoriumsView;

        /// <summary>
        /// Cached CurrentItem of _auditoriumsView, refreshed in OnAuditoriumChanged. It is null
        /// when the view has no current item. Executed methods dereference it without a check, so
        /// they depend on the matching CanExecute having rejected a null selection.
        /// </summary>
        Auditorium _auditorium;

        #endregion

        #region Constructor

        public MainWindowController(Window1 mainWindow)
        {
            _mainWindow = mainWindow;
            // Hooked first, so that saving and disconnecting run whenever the window closes.
            _mainWindow.Closed += OnMainWindowClosed;


            _auditoriumsView = JSDDataSource.Instance.Auditoriums.DefaultView;
            // The handler is attached before MoveCurrentToFirst, so that a change of current item
            // caused by the move raises CurrentChanged and fills _auditorium.
            _auditoriumsView.CurrentChanged += OnAuditoriumChanged;
            _auditoriumsView.MoveCurrentToFirst();
        }

        void OnAuditoriumChanged(object sender, EventArgs e)
        {
            // "as" yields null for a missing item or one that is not an Auditorium, and null
            // disables every command whose CanExecute checks the selection.
            _auditorium = _auditoriumsView.CurrentItem as Auditorium;
        }

        void OnMainWindowClosed(object sender, EventArgs e)
        {
            // A failed save is reported in a message box rather than rethrown, so the disconnect
            // loop and Destroy below still run.
            try
            {
                // Save User Settings
                JSDDataSource.Instance.Save();
            }
            catch (Exception ex)
            {
                string message = String.Format(Resources.ErrorMsg_AnErrorOcurred, ex.Message);
                MessageBox.Show(message, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Walks every auditorium, not only the selected one, but touches only those whose
            // connection is open.
            foreach (var auditorium in JSDDataSource.Instance.Auditoriums)
            {
                if (auditorium.Connection.Connected)
                {
                    // Bypass is cleared before Disconnect, while the link is still open.
                    auditorium.UnitControl.Bypass = false; // turn thru off
                    auditorium.Connection.Disconnect();    // disconnect from all
                }


            }

            // Destroy comes last because the save and the loop above both still use
            // JSDDataSource.Instance.
            JSDDataSource.Instance.Destroy();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// True only when an auditorium is selected and its Id is not Auditorium.OverviewId, so the
        /// commands that use it never act on the overview entry.
        /// </summary>
        bool ValidAuditoriumSelected
        {
            get { return _auditorium != null && _auditorium.Id != Auditorium.OverviewId; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns the current item of the selected auditorium's Formats view, or null if there is
        /// none or it is not a Format. It dereferences _auditorium, so a selection is a
        /// precondition.
        /// </summary>
        public Format GetCurrentFormat()
        {
            return _auditorium.Config.Formats.CurrentItem as Format;
        }

        #endregion

        #region Commands

        public bool ChannelMixDefault_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChannelMixDefault_Executed()
        {
            var format = GetCurrentFormat();
            // A null format leaves the channel mix untouched.
            if (format != null)
                format.SetDefaultChannelMix();
        }

        public bool ChangeFormat1_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        /// <summary>
        /// The seven ChangeFormat commands map 1 to 4 onto FormatDig1 to FormatDig4, and 5 to 7
        /// onto FormatAnalog1 to FormatAnalog3.
        /// </summary>
        public void ChangeFormat1_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatDig1);
        }

        public bool ChangeFormat2_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChangeFormat2_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatDig2);
        }

        public bool ChangeFormat3_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChangeFormat3_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatDig3);
        }

        public bool ChangeFormat4_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChangeFormat4_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatDig4);
        }

        public bool ChangeFormat5_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChangeFormat5_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatAnalog1);
        }

        public bool ChangeFormat6_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChangeFormat6_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatAnalog2);
        }

        public bool ChangeFormat7_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void ChangeFormat7_Executed()
        {
            _auditorium.Config.SetCurrentFormat(Format.Formats.FormatAnalog3);
        }

        public bool SystemMuteToggle_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void SystemMuteToggle_Executed()
        {
            _auditorium.UnitControl.SystemMuteToggle();
        }

        public bool ManageAuditoriums_CanExecute
        {
            // Always enabled, because the dialog does not use the selected auditorium.
            get { return true; }
        }

        public void ManageAuditoriums_Executed()
        {
            var win = new ManageAuditoriums { Owner = _mainWindow };
            win.ShowDialog();
        }

        public bool ManageGroups_CanExecute
        {
            get { return true; }
        }

        public void ManageGroups_Executed()
        {
            var win = new ManageGroups { Owner = _mainWindow };
            win.ShowDialog();
        }

        public bool FileNew_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void FileNew_Executed()
        {
            // Starts in the user's Personal folder joined with the ConfigFolder resource, and
            // offers only the J60 file type.
            var dialog = new CommonDialog();
            dialog.Filter.Add(new FilterEntry(Resources.J60Filter, Resources.J60Ext));
            dialog.DefaultExtension = Resources.J60Ext;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Resources.ConfigFolder;

            // ShowSave returns false on cancel, in which case nothing is created.
            if (dialog.ShowSave(_mainWindow))
            {
                // Config.New may return null; then neither the auditorium nor the file is changed.
                var config = Config.New(dialog.FileName, _auditorium);
                if (config != null)
                {
                    config.AssignAuditorium(_auditorium);
                    // Save writes the auditorium's config, so the new one is assigned first.
                    _auditorium.Config = config;
                    config.Save(dialog.FileName);
                }
            }
        }

        public bool FileOpen_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void FileOpen_Executed()
        {

            var dialog = new CommonDialog();
            dialog.Filter.Add(new FilterEntry(Resources.J60Filter, Resources.J60Ext));
            dialog.Filter.Add(new FilterEntry(Resources.J60SDFilter, Resources.J60SDExt));
            // Open accepts three file types, while New and Save write only the J60 type.
            dialog.Filter.Add(new FilterEntry(Resources.J80Filter, Resources.J80Ext));
            dialog.DefaultExtension = Resources.J60Ext;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Resources.ConfigFolder;

            if (dialog.ShowOpen(_mainWindow))
            {
                // The format selected in the old config is captured before loading, so the loaded
                // config can be switched to the same FormatType; for example, a user on
                // FormatAnalog2 stays on FormatAnalog2 after opening a file.
                var currentFormat = _auditorium.Config.Formats.CurrentItem as Format;

                // A null result from Load leaves the current config and the unit untouched.
                var config = Config.Load(dialog.FileName, _auditorium);
                if (config != null)
                {
                    if (currentFormat != null)
                        config.SetCurrentFormat(currentFormat.FormatType);
                    _auditorium.Config = config;

                    // Settings are pushed only over an open connection; while offline the loaded
                    // config is just held in memory.
                    if (_auditorium.Connection.Connected)
                        _auditorium.SendDeviceParameters(); // push all the settings to the unit.
                }
            }
        }

        public bool FileSave_CanExecute
        {
            get { return ValidAuditoriumSelected; }
        }

        public void FileSave_Executed()
        {
            var dialog = new CommonDialog();
            dialog.Filter.Add(new FilterEntry(Resources.J60Filter, Resources.J60Ext));
            dialog.DefaultExtension = Resources.J60Ext;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Resources.ConfigFolder;

            if (dialog.ShowSave(_mainWindow))
            {
                // Writes the auditorium's existing config to the chosen path without replacing
                // _auditorium.Config.
                _auditorium.Config.Save(dialog.FileName);
            }
        }

        public bool CommConnect_CanExecute
        {
            get
            {
                // Connect is offered for any valid selection, whatever the current connection
                // state.
                if (!ValidAuditoriumSelected)
                    return false;

                return true;
            }
        }

        public void CommConnect_Executed()
        {
            _auditorium.Connection.Connect();
        }

        public bool CommDisconnect_CanExecute
        {
            get
            {
                if (!ValidAuditoriumSelected)
                    return false;

                return true;
            }
        }

        public void CommDisconnect_Executed()
        {
            // Disconnecting goes through a dialog bound to the auditorium instead of calling
            // Disconnect directly.
            var win = new DisconnectDialog { Owner = _mainWindow, DataContext = _auditorium };
            win.ShowDialog();
        }

        public bool CommSettings_CanExecute
        {
            get
            {
                if (!ValidAuditoriumSelected)
                    return false;

                // Connection settings can be edited only while the auditorium is disconnected.
                return !_auditorium.Connection.Connected;
            }
        }

        public void CommSettings_Executed()
        {
            // The USB device list is refreshed before the dialog opens, so the dialog reflects the
            // devices present at that moment.
            JSDDataSource.Instance.RefreshUsbDevices();

            var win = new CommSettingsDialog { Owner = _mainWindow, DataContext = _auditorium.Connection };
            win.ShowDialog();
        }

        public bool SetDateTime_CanExecute
        {
            get
            {
                if (!ValidAuditoriumSelected)
                    return false;

                // Reading and setting the unit clock needs an open connection.
                return _auditorium.Connection.Connected;
            }
        }

        public void SetDateTime_Executed()
        {
            // Read the unit's current time and time zone before showing the dialog.
            _auditorium.UnitControl.GetUnitTime();
            _auditorium.UnitControl.GetUnitTimeZone();

            var win = new SetDateTimeDialog { Owner = _mainWindow, DataContext = _auditorium.UnitControl };
            win.ShowDialog();
        }

        public bool ChannelConfig_CanExecute
        {
            get
            {
                // Unlike ValidAuditoriumSelected, this null check alone also accepts the overview
                // entry.
                if (_auditorium == null)
                    return false;

                return true;
            }
        }

        public void ChannelConfig_Executed()
        {
            var win = new ChannelConfigDialog(_auditorium) { Owner = _mainWindow };
            win.ShowDialog();
        }

        public bool AdjustHeadroom_CanExecute
        {
            get
            {
                if (_auditorium == null)
                    return false;

                return true;
            }
        }

        public void AdjustHeadroom_Executed()
        {
            var win = new AdjustHeadroomDialog(_auditorium.Config) { Owner = _mainWindow };
            win.ShowDialog();
        }

        public bool SaveUnitSettings_CanExecute
        {
            get
            {
                if (_auditorium == null)
                    return false;

                // Writing settings to the unit requires a connection; the two false arguments are
                // passed as they stand.
                return _auditorium.Connection.Connected;
            }
        }

        public void SaveUnitSettings_Executed()
        {
            _auditorium.Config.SaveUnitSettings(false, false);
        }

        public bool BackupSDCard_CanExecute
        {
            get
            {
                if (_auditorium == null)
                    return false;

                // The SD card backup runs only while connected.
                return _auditorium.Connection.Connected;
            }
        }

        public void BackupSDCard_Executed()
        {
            _auditorium.Config.BackupToSDCard();
        }

        /// <summary>
        /// Enabled only when the unit supports parametric EQ and the selected channel is not a
        /// Coaxial or Optical output. If Channels has no current item, or it is not a Channel, the
        /// command is disabled.
        /// </summary>
        public bool GraphicEqualization_CanExecute
        {
            get
            {
                // No auditorium or channels, ignore.
                if (_auditorium == null || _auditorium.Config.Channels == null) return false;
                // Both EQ mode commands are disabled unless the unit reports parametric EQ
                // support.
                if (!_auditorium.UnitControl.SupportsParametricEQ) return false;
                var selectedChannel = _auditorium.Config.Channels.CurrentItem as Channel;
                if (selectedChannel == null) return false;
                {
                    // EQ on the HI or VN outs, ignore.
                    if (selectedChannel.ChannelId == Channel.Channels.HI) return false;
                    if (selectedChannel.ChannelId == Channel.Channels.VN) return false;
                }

                return true;
            }
        }

        public void GraphicEqualization_Executed()
        {
            // Turning on graphic EQ means turning ParametricEQ off. If parametric EQ is active,
            // the user confirms the overwrite: Yes sets ParametricEQ to false, and No keeps it
            // true. If it is already false, it is simply set to false again.
            if (_auditorium.Config.ParametricEQ)
            {
                if (MessageBox.Show(Resources.PromptOverWritingParametricEQSettings, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    _auditorium.Config.ParametricEQ = false;
                }
                else
                {
                    _auditorium.Config.ParametricEQ = true;
                }
            }
            else
            {
                _auditorium.Config.ParametricEQ = false;
            }
        }

        public bool ParametricEqualization_CanExecute
        {
            get
            {
                // No auditorium or channels, ignore.
                if (_auditorium == null || _auditorium.Config.Channels == null) return false;
                // Same enabling rules as GraphicEqualization_CanExecute.
                if (!_auditorium.UnitControl.SupportsParametricEQ) return false;
                var selectedChannel = _auditorium.Config.Channels.CurrentItem as Channel;
                if (selectedChannel == null) return false;
                {
                    // EQ on the HI or VN outs, ignore.
                    if (selectedChannel.ChannelId == Channel.Channels.HI) return false;
                    if (selectedChannel.ChannelId == Channel.Channels.VN) return false;
                }

                return true;
            }
        }

        public void ParametricEqualization_Executed()
        {
            // Mirror of GraphicEqualization_Executed: starting from graphic (ParametricEQ false),
            // Yes switches to parametric and No stays graphic, while an already parametric config
            // stays true.
            if (!_auditorium.Config.ParametricEQ)
            {
                if (MessageBox.Show(Resources.PromptOverWritingGraphicEQSettings, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    _auditorium.Config.ParametricEQ = true;
                }
                else
                {
                    _auditorium.Config.ParametricEQ = false;
                }
            }
            else
            {
                _auditorium.Config.ParametricEQ = true;
            }
        }

        public bool FlattenEQ_CanExecute
        {
            get
            {
                // No auditorium or channels, ignore.
                if (_auditorium == null || _auditorium.Config.Channels == null) return false;

                // Unlike the two EQ mode commands, flattening does not require
                // SupportsParametricEQ; it only needs a selected channel other than HI or VN.
                var selectedChannel = _auditorium.Config.Channels.CurrentItem as Channel;
                if (selectedChannel == null) return false;
                {
                    // EQ on the HI or VN outs, ignore.
                    if (selectedChannel.ChannelId == Channel.Channels.HI) return false;
                    if (selectedChannel.ChannelId == Channel.Channels.VN) return false;
                }

                return true;
            }
        }

        public void FlattenEQ_Executed()
        {
            // Only a Yes answer flattens; any other answer changes nothing.
            if (MessageBox.Show(Resources.PromptOverWritingEQSettings, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                _auditorium.Config.FlattenSelectedEQ();
            }
        }

        public bool MicCalibration_CanExecute
        {
            get
            {
                if (_auditorium == null)
                    return false;

                // Microphone calibration works against the live unit, so it needs a connection.
                return _auditorium.Connection.Connected;
            }
        }

        public void MicCalibration_Executed()
        {
            var win = new MicrophoneCalDialog { Owner = _mainWindow, DataContext = _auditorium.UnitControl };
            win.ShowDialog();
        }

        public bool MicLibraryOpen_CanExecute
        {
            get { return _auditorium != null; }
        }

        public void MicLibraryOpen_Executed()
        {

            var dialog = new CommonDialog();
            // IniFileType serves as both the filter label and the extension, and the dialog starts
            // in the Personal folder joined with MicLibraryFolder.
            dialog.Filter.Add(new FilterEntry(Resources.IniFileType, Resources.IniFileType));
            dialog.DefaultExtension = Resources.IniFileType;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Resources.MicLibraryFolder;

            if (dialog.ShowOpen(_mainWindow))
            {
                string fileName = dialog.FileName;
                // The file is read only if the dialog produced a name.
                if (fileName != null)
                    _auditorium.UnitControl.AutoEQ.MicLibReadFile(fileName);

            }
        }

        public bool CopyEQ_CanExecute
        {
            get { return _auditorium != null; }
        }

        public void CopyEQ_Executed()
        {
            var win = new EqCopyDialog { Owner = _mainWindow, DataContext = _auditorium.Config };
            win.ShowDialog();
        }

        public bool CopyFilter_CanExecute
        {
            get { return _auditorium != null; }
        }

        public void CopyFilter_Executed()
        {
            var win = new FilterCopyDialog { Owner = _mainWindow, DataContext = _auditorium.Config };
            win.ShowDialog();
        }

        public bool OpenCurveFile_CanExecute
        {
            get
            {
                // No auditorium or channels, ignore.
                if (_auditorium == null || _auditorium.Config.Channels == null) return false;

                var selectedChannel = _auditorium.Config.Channels.CurrentItem as Channel;
                // Same channel rules as FlattenEQ: there must be a current Channel, and it must
                // not be HI or VN.
                if (selectedChannel == null) return false;
                {
                    // EQ on the HI or VN outs, ignore.
                    if (selectedChannel.ChannelId == Channel.Channels.HI) return false;
                    if (selectedChannel.ChannelId == Channel.Channels.VN) return false;

                }

                return true;
            }
        }

        public void OpenCurveFile_Executed()
        {
            var dialog = new CommonDialog();
            // Starts in the Personal folder joined with EQCurveFolder and offers only the J100
            // response type.
            dialog.Filter.Add(new FilterEntry(Resources.J100ResponseFilter, Resources.J100ResponseExt));
            dialog.DefaultExtension = Resources.J100ResponseExt;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Resources.EQCurveFolder;

            if (dialog.ShowOpen(_mainWindow))
                _auditorium.UnitControl.RespCurveFile(dialog.FileName);
        }

        public bool SpeakerLibrary_CanExecute
        {
            get { return _auditorium != null; }
        }

        public void SpeakerLibrary_Executed()
        {
            // The crossover library and copy dialogs bind to the config and need only a selection,
            // not a connection.
            var win = new CrossoverLoadDialog { Owner = _mainWindow, DataContext = _auditorium.Config };
            win.ShowDialog();
        }

        public bool CopyXover_CanExecute
        {
            get { return _auditorium != null; }
        }

        public void CopyXover_Executed()
        {
            var win = new CrossoverCopyDialog { Owner = _mainWindow, DataContext = _auditorium.Config };
            win.ShowDialog();
        }

        /// <summary>
        /// Disabled when no auditorium is selected, like the other CanExecute getters that read
        /// _auditorium.
        /// </summary>
        public bool SWUpdateDownload_CanExecute
        {
            get { return _auditorium != null && _auditorium.Connection.Connected; }
        }

        public void SWUpdateDownload_Execute()
        {
            // Firmware loading runs through the selected auditorium's Download object.
            _auditorium.Download.LoadFirmware();
        }

        public bool ClearAuditoriumError_CanExecute
        {
            get
            {
                if (_auditorium == null)
                    return false;

                return true;
            }
        }

        public void ClearAuditoriumError_Executed()
        {
            _auditorium.Problem = false; // Clear the error because they don't want to hear it. 
            // The system log is cleared first and then gets one message, so afterwards it holds
            // the clear notice.
            JSDDataSource.Instance.ClearSystemLog();
            JSDDataSource.Instance.LogSystemMessage(Resources.SystemLogClear);
        }


        public bool UnitLogGetLatest_CanExecute
        {
            // The three log download and save commands need an open connection.
            get { return _auditorium != null && _auditorium.Connection.Connected; }
        }

        public void UnitLogGetLatest_Executed()
        {
            _auditorium.UnitLog.DownloadLatest();
        }

        public bool UnitLogGetAll_CanExecute
        {
            get { return _auditorium != null && _auditorium.Connection.Connected; }
        }

        public void UnitLogGetAll_Executed()
        {
            _auditorium.UnitLog.DownLoadAll();
        }

        public bool UnitLogSave_CanExecute
        {
            get { return _auditorium != null && _auditorium.Connection.Connected; }
        }

        public void UnitLogSave_Executed()
        {
            var dialog = new CommonDialog();
            dialog.Filter.Add(new FilterEntry(Resources.J100LogFilter, Resources.J100LogExt));
            // Unlike the other file commands, no InitialDirectory is set, so the dialog opens in
            // its own default location.
            dialog.DefaultExtension = Resources.J100LogExt;

            if (dialog.ShowSave(_mainWindow))
                _auditorium.UnitLog.SaveUnitLog(dialog.FileName);
        }

        public bool UnitLogClear_CanExecute
        {
            // Clear and Cancel need only a selection, not a connection.
            get { return _auditorium != null; }
        }

        public void UnitLogClear_Executed()
        {
            _auditorium.UnitLog.ClearUnitLog();
        }

        public bool UnitLogCancel_CanExecute
        {
            get { return _auditorium != null; }
        }

        public void UnitLogCancel_Executed()
        {
            _auditorium.UnitLog.CancelUnitLog();
        }

        public bool SetNtpAddress_CanExecute
        {
            // Sending the NTP address requires NtpEnable in the config as well as a connection.
            get { return _auditorium != null && _auditorium.Config.NtpEnable && _auditorium.Connection.Connected; }
        }

        public void SetNtpAddress_Executed()
        {
            _auditorium.Config.SetNtpAddress();
        }

        public bool AESStatus_CanExecute
        {
            get { return _auditorium != null && _auditorium.Connection.Connected; }
        }

        public void AESStatus_Executed()
        {
            // Queries AES status from the connected unit.
            _auditorium.UnitStatus.GetAesStatus();
        }

        public bool AdonerCommand_CanExecute
        {
            // Enabled whenever an auditorium is selected, including the overview entry.
            get { return _auditorium != null; }
        }

        public void AdonerCommand_Executed()
        {
            _auditorium.AdornerCommand();
        }
        #endregion
    }
}
