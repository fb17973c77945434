/*
 * A firmware update view that sets the target device and download file on the Download object held
 * as the firmwareDownload element's DataContext. Picking a device sets its target code and enables
 * browsing, and picking a file through an open dialog passes its path to Download.Load. A text
 * handler strips tab, pipe and slash characters from any text box it is attached to.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using JSD60.Properties;
using JSD60Lib.Model;
using MessageBox = System.Windows.MessageBox;

namespace JSD60.DefaultSkin.Views
{
	/// <summary>
	/// Interaction logic for SWUpdate.xaml
	/// </summary>
	public partial class SWUpdate : UserControl
	{
	    private String _dlFile;

		public SWUpdate()
	    {
	        InitializeComponent();
	    }

        private void OnDeviceFirmwareSel(object sender, SelectionChangedEventArgs e)
	    {
			Download download = firmwareDownload.DataContext as Download;

	        // Indices 0, 1 and 2 map to "pic", "dsp" and "fp"; the restore instructions show only
	        // for the first, and any other index, such as -1 with nothing selected, changes
	        // nothing.
	        switch (DeviceFirmwareLst.SelectedIndex)
	        {
	            case 0: // PIC
	                download.TargetDevice = "pic";
	                RestoreInstructions.Visibility = Visibility.Visible;
	                BrowseBtn.IsEnabled = true;

	                break;
                case 1: // DSP
                    download.TargetDevice = "dsp";
	                RestoreInstructions.Visibility = Visibility.Collapsed;
	                BrowseBtn.IsEnabled = true;
                    break;
                case 2: // Front Panel
					download.TargetDevice = "fp";
                    RestoreInstructions.Visibility = Visibility.Collapsed;
                    BrowseBtn.IsEnabled = true;
                    break;
	        }
        }

        private void OnBrowseBtn(object sender, RoutedEventArgs e)
        {
            // Cleared first so that a cancelled dialog leaves no earlier file name; Load runs only
            // when the dialog returns true.
            _dlFile = null;
            Download download = firmwareDownload.DataContext as Download;

            // Create dialog instance and set location and parent window.
            var dlg = new CommonDialog();

            // Add file filters.
            dlg.Filter.Add(new FilterEntry(Properties.Resources.JSD100DLFilter, Properties.Resources.JSD100DLExt));
            
            // Set default extension.
			dlg.DefaultExtension = Properties.Resources.JSD100DLExt;

			if (!string.IsNullOrEmpty(download.LastFilePath))
				dlg.InitialDirectory = download.LastFilePath;

            if (dlg.ShowOpen(Application.Current.MainWindow))
            {
                _dlFile = dlg.FileName;
                download.Load(_dlFile);
            }

        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = (TextBox)sender;
            int selectionStart = textbox.SelectionStart;
            // The character class also matches the pipe, so "a|b/c" becomes "abc"; the saved caret
            // position is then put back after the text is reassigned.
            textbox.Text = Regex.Replace(textbox.Text, @"[\t|/]", "");
            textbox.SelectionStart = selectionStart;
        }

	}
}
