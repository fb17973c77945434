/*
 * Lets the user load or save microphone calibration files for the unit in the window's data
 * context, and close the window through a command. The Loaded handler caches that data context as
 * a UnitControl, and all three command handlers use this cached reference, so they rely on Loaded
 * having run first. The open and save handlers build the same file dialog, filtered to the ini
 * file type, and hand the chosen path to the unit's AutoEQ object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JSD60.Properties;
using JSD60Lib.Model;

#pragma warning disable 1591

namespace JSD60.UI {
    /// <summary>
    /// Interaction logic for MicrophoneCalDialog.xaml
    /// </summary>
    public partial class MicrophoneCalDialog : Window {
        /// <summary>
        /// Null until Loaded runs, and stays null if the data context is not a UnitControl.
        /// </summary>
        UnitControl _UnitControl;

        public MicrophoneCalDialog() {
            InitializeComponent();
        }

        private void MicrophoneCalDialog_Loaded(object sender, RoutedEventArgs e) {
            _UnitControl = DataContext as UnitControl;
        }

        /// <summary>
        /// Handle opening microphone calibration file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MicLibraryOpen_Executed(object sender, ExecutedRoutedEventArgs e) {
            MicrophoneCalDialog f = sender as MicrophoneCalDialog;
            CommonDialog dlg = new CommonDialog();

            dlg.Filter.Add(new FilterEntry(Properties.Resources.IniFileType, Properties.Resources.IniFileType));
            dlg.DefaultExtension = Properties.Resources.IniFileType;
            // Built by plain concatenation, so the resource folder name must carry its own leading
            // separator.
            dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Properties.Resources.MicLibraryFolder;

            // Nothing is read unless the user confirms the dialog and a file name comes back.
            if(dlg.ShowOpen(f.Owner)) {
                string FileName = dlg.FileName;

                if(FileName != null) {
                    _UnitControl.AutoEQ.MicLibReadFile(FileName);
                }
            }
        }

        /// <summary>
        /// Handle saving microphone calibration file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MicLibrarySave_Executed(object sender, ExecutedRoutedEventArgs e) {
            MicrophoneCalDialog f = sender as MicrophoneCalDialog;
            CommonDialog dlg = new CommonDialog();

            dlg.Filter.Add(new FilterEntry(Properties.Resources.IniFileType, Properties.Resources.IniFileType));
            dlg.DefaultExtension = Properties.Resources.IniFileType;
            dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Properties.Resources.MicLibraryFolder;
            // Same dialog setup as opening; only the save prompt and the write call differ.
            if(dlg.ShowSave(f.Owner)) {
                string FileName = dlg.FileName;

                if(FileName != null) {
                    _UnitControl.AutoEQ.WriteMicCalFile(FileName);
                }
            }
        }

        /// <summary>
        /// Deactivate AutoEQ when closing dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Recomputes whether AutoEQ is available before the window closes.
            _UnitControl.SetAutoEqEnable();
            Close();
        }
    }
}

#pragma warning restore 1591
