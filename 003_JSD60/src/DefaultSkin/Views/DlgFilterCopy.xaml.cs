using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JSD60.Properties;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgFilterCopy.xaml
    /// </summary>
    public partial class DlgFilterCopy
    {
        /// <summary>
        /// The _config.
        /// </summary>
        private Config _config;

        /// <summary>
        /// The _channel.
        /// </summary>
        private JSD60Lib.Model.Channel _channel;

        /// <summary>
        /// The _filterCopyDestChannels.
        /// </summary>
        private ChannelCollection _filterCopyDestChannels;

        /// <summary>
        /// The _filterCopyDestChannelsView.
        /// </summary>
        private ListCollectionView _filterCopyDestChannelsView;

        /// <summary>
        /// The _filterCopySourceChannels.
        /// </summary>
        private ChannelCollection _filterCopySourceChannels;

        /// <summary>
        /// The _filterCopySourceChannelsView.
        /// </summary>
        private ListCollectionView _filterCopySourceChannelsView;

        /// <summary>
        /// Index of the source channel last picked in the list; it is compared against each
        /// destination's ChannelId so a channel never copies onto itself.
        /// </summary>
        int nSelSourceChnl = 1;
        int nSelDestChnl = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlgFilterCopy"/> class.
        /// </summary>
        public DlgFilterCopy()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Loaded event of the FilterCopy control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FilterCopyLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a Config when Loaded fires; a null or other type makes
            // the next line throw.
            _config = DataContext as Config;
            _channel = _config.SelectedChannel;

            //Create source filter channel list and it's view to display channel names and active state
            // Both lists hold fresh Channel objects, so toggling Active here greys out an entry
            // without touching the live channels in the config.
            _filterCopySourceChannels = new ChannelCollection();
            for (Channel.Channels i = Channel.Channels.Left; i <= Channel.Channels.EX2; i++)
            {
                Channel channch = new Channel(i);
                // Ch4 and Ch5 are always shown inactive, whatever their state in the config.
                if (i == Channel.Channels.LFE1 || i == Channel.Channels.LFE2)
                    channch.Active = false;
                else
                    channch.Active = _config.ChannelsCol[(int)i].Active;
                _filterCopySourceChannels.Add(channch);
            }
            // Names are copied in a second pass after all nine entries exist, because the loop
            // indexes the collection by position.
            for (Channel.Channels i = Channel.Channels.Left; i <= Channel.Channels.EX2; i++)
            {
                _filterCopySourceChannels[(int)i].Name = _config.ChannelsCol[(int)i].Name;
            }
            _filterCopySourceChannelsView = CollectionViewSource.GetDefaultView(_filterCopySourceChannels) as ListCollectionView;

            //Create destination filter channel list and it's view to display channel names and active state
            _filterCopyDestChannels = new ChannelCollection();
            for (Channel.Channels i = Channel.Channels.Left; i <= Channel.Channels.EX2; i++)
            {
                Channel channch = new Channel(i);
                if (i == Channel.Channels.LFE1 || i == Channel.Channels.LFE2)
                    channch.Active = false;
                else
                    channch.Active = _config.ChannelsCol[(int)i].Active;
                _filterCopyDestChannels.Add(channch);
            }
            for (Channel.Channels i = Channel.Channels.Left; i <= Channel.Channels.EX2; i++)
            {
                _filterCopyDestChannels[(int)i].Name = _config.ChannelsCol[(int)i].Name;
            }
            _filterCopyDestChannelsView = CollectionViewSource.GetDefaultView(_filterCopyDestChannels) as ListCollectionView;

            // The list bindings read the two views when their DataContext is set, so both views
            // must exist first; the source selection then finds the destination list built.
            sourceChannelSelectList.DataContext = this;
            destChannelSelectList.DataContext = this;
            // Preselects the channel currently open in the editor as the copy source.
            sourceChannelSelectList.SelectedIndex = (int)_channel.ChannelId;

            // Runs once both lists exist, so the current source is disabled as a destination from
            // the start.
            UpdateDestChannelList();
        }

        /// <summary>
        /// Updates the destination channel list.
        /// </summary>
        private void UpdateDestChannelList()
        {
            // Active is recomputed from the config on every call, so the channel that was the
            // previous source is enabled again.
            for (Channel.Channels i = Channel.Channels.Left; i <= Channel.Channels.EX2; i++)
            {
                if (i == Channel.Channels.LFE1 || i == Channel.Channels.LFE2)
                    _filterCopyDestChannels[(int)i].Active = false;
                else
                    _filterCopyDestChannels[(int)i].Active = _config.ChannelsCol[(int)i].Active;
            }

            // With no source selected there is nothing to exclude, and indexing with -1 would
            // throw.
            if (sourceChannelSelectList.SelectedIndex < 0)
                return;

            // The source channel cannot also be picked as a destination.
            _filterCopyDestChannels[sourceChannelSelectList.SelectedIndex].Active = false;
        }

        private void SourceChannelSelectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // May be -1 if the source selection is cleared; the copy handler then copies nothing.
            nSelSourceChnl = sourceChannelSelectList.SelectedIndex;

            //Unselect all items in destination list.
            destChannelSelectList.SelectedIndex = -1;

            // Guards against running before Loaded has filled the destination collection are not
            // present, so this relies on the source collection being built first.
            UpdateDestChannelList();
        }

        /// <summary>
        /// Indicates when the destination selection channel list has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void DestinationChannelSelectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected index is kept here; the copy handler reads the whole
            // multi-selection instead.
            nSelDestChnl = destChannelSelectList.SelectedIndex;

            if (destChannelSelectList.SelectedIndex == -1)
                FilterCopyBtn.Visibility = Visibility.Hidden;
            else
                FilterCopyBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called when the Filter Copy button is clicked
        /// </summary>    
       private void FilterCopyBtn_OnClick(object sender, RoutedEventArgs e)
        {

            // The button is hidden before copying, so a second click cannot repeat the copy until
            // the destination selection changes.
            FilterCopyBtn.Visibility = Visibility.Hidden;
            int selectedDest = destChannelSelectList.SelectedItems.Count;
            // Allow multiple destinations for filter copy
            if (selectedDest > 0 && nSelSourceChnl >= 0)
            {
                for (int channel = 0; channel < selectedDest; channel++)
                {
                   Channel item = (Channel)destChannelSelectList.SelectedItems[channel];
                   // Works by ChannelId rather than list position, so the result does not depend
                   // on selection order.
                   nSelDestChnl = (int)item.ChannelId;
                   // Skips a destination equal to the source, which would otherwise copy a channel
                   // onto itself.
                   if (nSelSourceChnl != nSelDestChnl)
                       _config.FilterCopyChnl(nSelDestChnl, nSelSourceChnl);
                }
            }
        }
        // Cancel button
        private void OnCloseBtn(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.CloseDialog).Execute(null);
        }

        /// <summary>
        /// Gets the _filterCopyDestChannelsView.
        /// Used for Binding
        /// </summary>
        /// <value>The _filter copy dest channels view.</value>
        public ListCollectionView FilterCopyDestChannels
        {
            get { return _filterCopyDestChannelsView; }
        }

        /// <summary>
        /// Gets the _filterCopySourceChannelsView.
        /// Used for Binding
        /// </summary>
        /// <value>The _filter copy source channels view.</value>
        public ListCollectionView FilterCopySourceChannels
        {
            get { return _filterCopySourceChannelsView; }
        }
    }
}
