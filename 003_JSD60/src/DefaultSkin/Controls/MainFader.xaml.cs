using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JSD60.DefaultSkin.Controls
{
    /// <summary>
    /// Interaction logic for MainFader.xaml
    /// </summary>
    public partial class MainFader : UserControl
    {
        /// <summary>
        /// Milliseconds between pushes of the fader value while it is held.
        /// </summary>
        const int UpdateInterval = 250;

        SynchronizationContext _syncContext;
        Timer _updateTimer;
        volatile bool _held;

        public MainFader()
        {
            InitializeComponent();

            // A period of -1 never repeats; each tick re-arms the timer itself, so a slow push
            // cannot overlap the next one.
            _updateTimer = new Timer(a => UpdateTimer(), null, -1, -1);
            levelDisplay.Loaded += levelDisplay_Loaded;
        }

        void levelDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            // Create a rectangle with rounded corners.
            levelDisplay.Clip = new RectangleGeometry(new Rect(levelDisplay.RenderSize), 10, 10);
        }

        private void mainFader_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The UI thread's context is captured here because the timer callback runs on a
            // thread-pool thread.
            _syncContext = SynchronizationContext.Current;
            _held = true;

            // Due time 0 pushes the value right away when the drag starts.
            _updateTimer.Change(0, -1);
        }

        void mainFader_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The timer is stopped first, then the final value is pushed so the release position
            // always reaches the source.
            _held = false;
            _updateTimer.Change(-1, -1);

            UpdateFaderSource();
        }

        private void mainFader_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key repeats are skipped so holding a key does not keep restarting the timer.
            if (!e.IsRepeat)
            {
                _syncContext = SynchronizationContext.Current;
                _held = true;

                _updateTimer.Change(0, -1);
            }
        }

        void mainFader_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            _held = false;
            _updateTimer.Change(-1, -1);
            UpdateFaderSource();
        }

        void UpdateTimer()
        {
            // Send blocks until the UI thread has updated the binding, and only then is the next
            // tick armed, unless the fader was released meanwhile.
            _syncContext.Send(a => UpdateFaderSource(), null);

            if (_held)
                _updateTimer.Change(UpdateInterval, -1);
        }

        /// <summary>
        /// Needed because the Slider's value binding apparently does not update its source on every
        /// change; this pushes the current value explicitly.
        /// </summary>
        void UpdateFaderSource()
        {
            // Update the Fader Binding being dragged by the user.
            mainFader.GetBindingExpression(Slider.ValueProperty).UpdateSource();
        }
    }
}
