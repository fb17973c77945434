/*
 * Exposes AudioDecodeCol, a dependency property holding a collection of audio decode entries that
 * the view's markup can bind to.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using static JSD60Lib.Model.Format;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for Formats.xaml
    /// </summary>
    public partial class Formats : UserControl
    {
        public Formats()
        {
            InitializeComponent();
        }

        public ObservableCollection<AudioDecodes> AudioDecodeCol
        {
            get { return (ObservableCollection<AudioDecodes>)GetValue(AudioDecodeColPropertry); }
            set { SetValue(AudioDecodeColPropertry, value); }
        }

        /// <summary>
        /// The default collection is created once in the metadata. It is shared by every Formats
        /// instance that never sets the property, so items added through one view appear in all of
        /// them.
        /// </summary>
        public static readonly DependencyProperty AudioDecodeColPropertry =
            DependencyProperty.Register("AudioDecodeCol", typeof(ObservableCollection<AudioDecodes>), typeof(Formats),
                                        new PropertyMetadata(new ObservableCollection<AudioDecodes>()));
    }
}
