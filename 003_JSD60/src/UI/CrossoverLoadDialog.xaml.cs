/*
 * Window that lets the user pick a speaker library file for a Config supplied as its DataContext.
 * The Loaded handler captures that Config, the SpeakerLibrary handler shows an open-file dialog
 * filtered to the IniFileType resource and writes the chosen path back into it, and the
 * CloseDialog handler closes the window. Loaded has to run before SpeakerLibrary executes, because
 * the handler uses the captured Config.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JSD60.Properties;
using JSD60Lib.Model;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for CrossoverLoadDialog.xaml
    /// </summary>
    public partial class CrossoverLoadDialog : Window
    {
        private Config _config;
        
        public CrossoverLoadDialog()
        {
            InitializeComponent();
        }

        
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void CrossoverLoadDialogLoaded(object sender, RoutedEventArgs e)
        {
            // The as cast leaves _config null when the DataContext is not a Config.
            _config = DataContext as Config;
        }
        
        // ReSharper disable once UnusedMember.Local
        private void SpeakerLibrary_Executed(object sender, ExecutedRoutedEventArgs e)
        {                                                 
            // The sender's Owner becomes the parent of the file dialog, so the handler expects
            // this window as sender.
            var dlg = sender as CrossoverLoadDialog;
            var commonDialog = new CommonDialog();
            commonDialog.Filter.Add(new FilterEntry(JSD60.Properties.Resources.IniFileType, JSD60.Properties.Resources.IniFileType));
            commonDialog.DefaultExtension = JSD60.Properties.Resources.IniFileType;
            // The Documents folder and the SpeakerFolderWelvitec resource are joined by plain
            // concatenation, so any separator has to come from the resource text.
            commonDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + JSD60.Properties.Resources.SpeakerFolderWelvitec;
            // Only a confirmed selection updates the path; cancelling leaves SpkrLibFilePathName
            // unchanged.
            if (commonDialog.ShowOpen(dlg.Owner))
            {
                _config.SpkrLibFilePathName = commonDialog.FileName;
            }
        }
        
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
