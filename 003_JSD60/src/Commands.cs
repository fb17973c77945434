/*
 * Declares the application's routed commands as shared static instances, grouped by the menu or
 * view area that uses them. An instance has no behaviour of its own: invoking it raises routed
 * Execute and CanExecute events that travel through the WPF element tree until a CommandBinding
 * for that same instance handles them. The microphone calibration dialog calls
 * ICommand.Execute(null) on MicLibrarySave, MicLibraryOpen and CloseDialog, and the crossover load
 * dialog has handlers for SpeakerLibrary and CloseDialog, so the object reference is the key
 * linking senders and handlers.
 */
using System.Windows.Input;

namespace JSD60
{
    /// <summary>
    /// Every field uses the parameterless RoutedCommand constructor, so none has a name, owner type
    /// or input gesture; matching is by reference only, and replacing a field with a new instance
    /// would detach every binding made against the old one.
    /// </summary>
    public static class Commands
    {
        // Edit Menu
        public static readonly RoutedCommand ManageAuditoriums  = new RoutedCommand();
        public static readonly RoutedCommand ManageGroups       = new RoutedCommand();

        // File Menu
        public static readonly RoutedCommand FileNew    = new RoutedCommand();
        public static readonly RoutedCommand FileOpen   = new RoutedCommand();
        public static readonly RoutedCommand FileSave   = new RoutedCommand();

        // Auditorium Menu
        public static readonly RoutedCommand ChannelMixDefault     = new RoutedCommand();
        /// <summary>
        /// ChangeFormat1 to ChangeFormat7 are seven separate instances, and each needs its own
        /// binding, since nothing here maps a number to a command.
        /// </summary>
        public static readonly RoutedCommand ChangeFormat1 = new RoutedCommand();
        public static readonly RoutedCommand ChangeFormat2 = new RoutedCommand();
        public static readonly RoutedCommand ChangeFormat3 = new RoutedCommand();
        public static readonly RoutedCommand ChangeFormat4 = new RoutedCommand();
        public static readonly RoutedCommand ChangeFormat5 = new RoutedCommand();
        public static readonly RoutedCommand ChangeFormat6 = new RoutedCommand();
        public static readonly RoutedCommand ChangeFormat7 = new RoutedCommand();
        public static readonly RoutedCommand SystemMuteToggle = new RoutedCommand();

        // Communication
        public static readonly RoutedCommand CommConnect    = new RoutedCommand();
        public static readonly RoutedCommand CommDisconnect = new RoutedCommand();
        public static readonly RoutedCommand CommSettings   = new RoutedCommand();

        // Output
        public static readonly RoutedCommand ChannelConfig = new RoutedCommand();

        // Global
        public static readonly RoutedCommand AdjustHeadroom     = new RoutedCommand();
        public static readonly RoutedCommand SaveUnitSettings   = new RoutedCommand();
        public static readonly RoutedCommand BackupSDCard       = new RoutedCommand();
        public static readonly RoutedCommand ClearAuditoriumError   = new RoutedCommand();

        // Logging
        public static readonly RoutedCommand UnitLogGetLatest   = new RoutedCommand();
        public static readonly RoutedCommand UnitLogGetAll      = new RoutedCommand();
        public static readonly RoutedCommand UnitLogSave        = new RoutedCommand();
        public static readonly RoutedCommand UnitLogClear       = new RoutedCommand();
        public static readonly RoutedCommand UnitLogCancel      = new RoutedCommand();
        
        // Diagnostics
        public static readonly RoutedCommand SetDateTime    = new RoutedCommand();
        public static readonly RoutedCommand SetNtpAddress  = new RoutedCommand();
        public static readonly RoutedCommand AESStatus      = new RoutedCommand();
        public static readonly RoutedCommand GraphicEqualization    = new RoutedCommand();
        public static readonly RoutedCommand ParametricEqualization = new RoutedCommand();
        public static readonly RoutedCommand MicCalibration         = new RoutedCommand();
        /// <summary>
        /// MicLibraryOpen and MicLibrarySave are raised from the calibration dialog's buttons with
        /// a null parameter, so their handlers cannot rely on e.Parameter.
        /// </summary>
        public static readonly RoutedCommand MicLibraryOpen         = new RoutedCommand();
        public static readonly RoutedCommand MicLibrarySave         = new RoutedCommand();

        // Equalizer
        public static readonly RoutedCommand FlattenEQ   = new RoutedCommand();
        public static readonly RoutedCommand CopyEQ      = new RoutedCommand();
        public static readonly RoutedCommand CopyEQTreeBtn = new RoutedCommand();
        public static readonly RoutedCommand OpenCurveFile = new RoutedCommand();
        
        // Filters
        public static readonly RoutedCommand CopyFilter  = new RoutedCommand();
        /// <summary>
        /// SpeakerLibrary is handled in the crossover load dialog, which opens a file picker and
        /// stores the chosen path in its Config.
        /// </summary>
        public static readonly RoutedCommand SpeakerLibrary  = new RoutedCommand();

        // Crossover
        public static readonly RoutedCommand CopyXover   = new RoutedCommand();

        // Software Update
        public static readonly RoutedCommand SWUpdateDownload = new RoutedCommand();

        // Adorner Command
        public static readonly RoutedCommand AdonerCommand = new RoutedCommand();


        // Generic routed commands
        public static readonly RoutedCommand CloseDialog = new RoutedCommand();
    }
}
