using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JSD60.Properties;
using JSD60.DefaultSkin.Adoners;
using JSD60.DefaultSkin.Controls;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for UnitMainView.xaml
    /// </summary>
    public partial class UnitMainView : UserControl
    {
        /// <summary>
        /// Created once on the first data context change and reused; later changes only swap its
        /// DataContext.
        /// </summary>
        private StatusMessageAdorner _messageAdorner;
        private AuditoriumAdorner _aditoriumAdorner;

        private int selectedTab = -1;
        
        public UnitMainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method takes the data context and applies to it to the adorners to pick up the data changed events
        /// and allow the messages to show.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void UnitMainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender == null) return;
            // If construction or the adorner layer lookup throws, the failure is swallowed and the
            // field may stay null, which makes the DataContext assignment below throw.
            if (_messageAdorner == null)
            {
                try
                {
                    _messageAdorner = new StatusMessageAdorner(this);
                    // GetAdornerLayer returns null when no adorner layer exists above this control
                    // yet; the resulting exception is caught by the empty catch.
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    layer.Add(_messageAdorner);
                }
                catch
                {
                }
            }

            if (_aditoriumAdorner == null)
            {
                try
                {
                    _aditoriumAdorner = new AuditoriumAdorner(this);
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    layer.Add(_aditoriumAdorner);
                }
                catch
                {
                }
            }

            // Both adorners follow the view's DataContext so they receive its change
            // notifications.
            _aditoriumAdorner.DataContext = e.NewValue;
            _messageAdorner.DataContext = e.NewValue;
        }

        public enum UnitViewTabs
        {
            Summary,
            Formats,
            Equalizer,
            Filters,
            Crossovers,
            Outputs,
            Global,
            Advanced,
            SoftwareUpdate,
            Logging,
            Diagnostics
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void UnitTabViewSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            // The tab indexes follow UnitViewTabs; reordering the tabs in XAML breaks this mapping.
            selectedTab = UnitTabView.SelectedIndex;
            if (selectedTab == (int)UnitViewTabs.Equalizer ||
                selectedTab == (int)UnitViewTabs.Filters ||
                selectedTab == (int)UnitViewTabs.Crossovers)
            {
                // The cp panel is hidden on the equalizer, filter and crossover tabs and shown on
                // every other tab.
                cpPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                cpPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
