/*
 * A dialog that loads a default speaker-library file into one or more crossover channels of the
 * Config supplied as its DataContext. When it loads, it picks the biamp or triamp default file
 * under the user's Documents folder according to the crossover mode. It then binds the channel
 * list to the crossover collection and preselects the current channel. OK is enabled only while
 * something is selected; pressing it reads the file into each selected crossover and closes the
 * dialog through a shared command.
 */
using System.Windows;
using System.Windows.Controls;
using JSD60.Properties;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
	/// <summary>
	/// Interaction logic for DlgCrossoverLoad.xaml
	/// </summary>
	public partial class DlgCrossoverLoad : UserControl
	{
		private Config _config;
		
		public DlgCrossoverLoad()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// DataContext must already be a Config when the control loads, since the crossover mode,
		/// the library path and the selected channel are all read from it.
		/// </summary>
		private void DlgCrossoverLoadLoaded(object sender, RoutedEventArgs e)
		{
            this._config = DataContext as Config;
		    if (_config.CrossoverCol.CrossoverMode == CrossoverCollection.CrossoverModes.Biamp)
		    {
                _config.SpkrLibFilePathName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Properties.Resources.SpeakerFolderBiamp + @"\BiampDefault.ini";
            }
		    else
		    {
                _config.SpkrLibFilePathName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Properties.Resources.SpeakerFolderTriamp + @"\TriampDefault.ini";
            }

			var chnlid = this._config.SelectedChannel.ChannelId;
           
            this.DestinationChnlList.ItemsSource = _config.CrossoverCol;

			// Only channel ids below 5 (Left to LFE2, the channels with a crossover) are
			// preselected, since the index is used directly as the list position.
			if ((int) chnlid < 5)
			{
                this.DestinationChnlList.SelectedIndex = (int) chnlid;
                this.OkBtn.IsEnabled = true;
            }
			else
			{
                this.DestinationChnlList.SelectedIndex = -1;
                this.OkBtn.IsEnabled = false;
            }
		}

		private void DetinationChnlList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (this.DestinationChnlList.SelectedItems.Count > 0)
                this.OkBtn.IsEnabled = true;
			else
                this.OkBtn.IsEnabled = false;
        }

		/// <summary>
		/// Each selected item is treated as a Crossover and loaded by its channel name from the
		/// stored path; with no selection the dialog simply closes.
		/// </summary>
		private void OnOkBtn(object sender, RoutedEventArgs e)
		{
            var path = _config.SpkrLibFilePathName;
			if (this.DestinationChnlList.SelectedItems.Count > 0)
			{
				foreach (var item in this.DestinationChnlList.SelectedItems)
				{
					var selectedChnl = item as Crossover;
					this._config.CrossoverCol.SpeakerLibReadFile(path, selectedChnl.ChannelName);
				}
			}
			Commands.CloseDialog.Execute(null, this);
        }

		private void OpenFile_OnClick(object sender, RoutedEventArgs e)
		{
            Commands.SpeakerLibrary.Execute(null, this);
        }

		private void OnCloseBtn(object sender, RoutedEventArgs e)
		{
            Commands.CloseDialog.Execute(null, this);
        }
   }
}
