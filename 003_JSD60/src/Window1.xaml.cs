using System;
using System.Windows;
using System.Windows.Input;
using JSD60.Controllers;

namespace JSD60
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Created after InitializeComponent, so the auditorium list is already bound to the view
        /// the controller follows when it moves to the first auditorium.
        /// </summary>
        private readonly MainWindowController _controller;

        public Window1()
        {
            InitializeComponent();
            _controller = new MainWindowController(this);

            // Edit Menu
            Bind(Commands.ManageAuditoriums, () => _controller.ManageAuditoriums_CanExecute, _controller.ManageAuditoriums_Executed);
            Bind(Commands.ManageGroups, () => _controller.ManageGroups_CanExecute, _controller.ManageGroups_Executed);

            // File Menu
            Bind(Commands.FileNew, () => _controller.FileNew_CanExecute, _controller.FileNew_Executed);
            Bind(Commands.FileOpen, () => _controller.FileOpen_CanExecute, _controller.FileOpen_Executed);
            Bind(Commands.FileSave, () => _controller.FileSave_CanExecute, _controller.FileSave_Executed);

            // Auditorium Menu
            Bind(Commands.ChannelMixDefault, () => _controller.ChannelMixDefault_CanExecute, _controller.ChannelMixDefault_Executed);
            Bind(Commands.ChangeFormat1, () => _controller.ChangeFormat1_CanExecute, _controller.ChangeFormat1_Executed);
            Bind(Commands.ChangeFormat2, () => _controller.ChangeFormat2_CanExecute, _controller.ChangeFormat2_Executed);
            Bind(Commands.ChangeFormat3, () => _controller.ChangeFormat3_CanExecute, _controller.ChangeFormat3_Executed);
            Bind(Commands.ChangeFormat4, () => _controller.ChangeFormat4_CanExecute, _controller.ChangeFormat4_Executed);
            Bind(Commands.ChangeFormat5, () => _controller.ChangeFormat5_CanExecute, _controller.ChangeFormat5_Executed);
            Bind(Commands.ChangeFormat6, () => _controller.ChangeFormat6_CanExecute, _controller.ChangeFormat6_Executed);
            Bind(Commands.ChangeFormat7, () => _controller.ChangeFormat7_CanExecute, _controller.ChangeFormat7_Executed);
            Bind(Commands.SystemMuteToggle, () => _controller.SystemMuteToggle_CanExecute, _controller.SystemMuteToggle_Executed);

            // Communication
            Bind(Commands.CommConnect, () => _controller.CommConnect_CanExecute, _controller.CommConnect_Executed);
            Bind(Commands.CommDisconnect, () => _controller.CommDisconnect_CanExecute, _controller.CommDisconnect_Executed);
            Bind(Commands.CommSettings, () => _controller.CommSettings_CanExecute, _controller.CommSettings_Executed);

            // Output
            Bind(Commands.ChannelConfig, () => _controller.ChannelConfig_CanExecute, _controller.ChannelConfig_Executed);

            // Global
            Bind(Commands.AdjustHeadroom, () => _controller.AdjustHeadroom_CanExecute, _controller.AdjustHeadroom_Executed);
            Bind(Commands.SaveUnitSettings, () => _controller.SaveUnitSettings_CanExecute, _controller.SaveUnitSettings_Executed);
            Bind(Commands.BackupSDCard, () => _controller.BackupSDCard_CanExecute, _controller.BackupSDCard_Executed);
            Bind(Commands.ClearAuditoriumError, () => _controller.ClearAuditoriumError_CanExecute, _controller.ClearAuditoriumError_Executed);

            // Logging
            Bind(Commands.UnitLogGetLatest, () => _controller.UnitLogGetLatest_CanExecute, _controller.UnitLogGetLatest_Executed);
            Bind(Commands.UnitLogGetAll, () => _controller.UnitLogGetAll_CanExecute, _controller.UnitLogGetAll_Executed);
            Bind(Commands.UnitLogSave, () => _controller.UnitLogSave_CanExecute, _controller.UnitLogSave_Executed);
            Bind(Commands.UnitLogClear, () => _controller.UnitLogClear_CanExecute, _controller.UnitLogClear_Executed);
            Bind(Commands.UnitLogCancel, () => _controller.UnitLogCancel_CanExecute, _controller.UnitLogCancel_Executed);

            // Diagnostics
            Bind(Commands.SetDateTime, () => _controller.SetDateTime_CanExecute, _controller.SetDateTime_Executed);
            Bind(Commands.SetNtpAddress, () => _controller.SetNtpAddress_CanExecute, _controller.SetNtpAddress_Executed);
            Bind(Commands.GraphicEqualization, () => _controller.GraphicEqualization_CanExecute, _controller.GraphicEqualization_Executed);
            Bind(Commands.ParametricEqualization, () => _controller.ParametricEqualization_CanExecute, _controller.ParametricEqualization_Executed);
            Bind(Commands.MicCalibration, () => _controller.MicCalibration_CanExecute, _controller.MicCalibration_Executed);
            Bind(Commands.MicLibraryOpen, () => _controller.MicLibraryOpen_CanExecute, _controller.MicLibraryOpen_Executed);
            Bind(Commands.AESStatus, () => _controller.AESStatus_CanExecute, _controller.AESStatus_Executed);

            // Equalizer
            Bind(Commands.FlattenEQ, () => _controller.FlattenEQ_CanExecute, _controller.FlattenEQ_Executed);
            Bind(Commands.CopyEQ, () => _controller.CopyEQ_CanExecute, _controller.CopyEQ_Executed);
            Bind(Commands.OpenCurveFile, () => _controller.OpenCurveFile_CanExecute, _controller.OpenCurveFile_Executed);

            // Filters
            Bind(Commands.CopyFilter, () => _controller.CopyFilter_CanExecute, _controller.CopyFilter_Executed);
            Bind(Commands.SpeakerLibrary, () => _controller.SpeakerLibrary_CanExecute, _controller.SpeakerLibrary_Executed);

            // Crossover
            Bind(Commands.CopyXover, () => _controller.CopyXover_CanExecute, _controller.CopyXover_Executed);

            // Software Update
            Bind(Commands.SWUpdateDownload, () => _controller.SWUpdateDownload_CanExecute, _controller.SWUpdateDownload_Execute);

            // Adorner Command
            Bind(Commands.AdonerCommand, () => _controller.AdonerCommand_CanExecute, _controller.AdonerCommand_Executed);
        }

        /// <summary>
        /// Adds a window-level binding: CanExecute reads the controller's X_CanExecute property and
        /// Executed calls its X_Executed method.
        /// </summary>
        private void Bind(RoutedCommand command, Func<bool> canExecute, Action executed)
        {
            CommandBindings.Add(new CommandBinding(command,
                (sender, e) => executed(),
                (sender, e) => e.CanExecute = canExecute()));
        }
    }
}
