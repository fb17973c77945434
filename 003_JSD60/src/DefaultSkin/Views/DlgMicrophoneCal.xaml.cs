using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JSD60.Properties;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgMicrophoneCal.xaml
    /// </summary>
    public partial class DlgMicrophoneCal : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a UnitControl; the button handlers below do not use it.
        /// </summary>
        private UnitControl _UnitControl;
        
        public DlgMicrophoneCal()
        {
            InitializeComponent();
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void DlgMicrophoneCalLoaded(object sender, RoutedEventArgs e)
        {
            // Touches the singleton only to force it to be created before the dialog is used.
            _ = JSDDataSource.Instance;
            _UnitControl = DataContext as UnitControl;
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void OnCloseBtn(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.CloseDialog).Execute(null);
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void SaveBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.MicLibrarySave).Execute(null);
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once UnusedParameter.Local
        private void OpenFileBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.MicLibraryOpen).Execute(null);
        }
    }
}
