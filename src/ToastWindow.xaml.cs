/*
 * Shows one toast with a title, a bound list of messages and a background brush parsed from the
 * color string, falling back to black if it cannot be parsed. On load it slides in from the side
 * named by the location and starts a one-second countdown that pauses while the mouse is over the
 * window. At zero it slides out and closes. A left click invokes the click callback and closes at
 * once, and every close raises the closed callback through the Closed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EZContactBook.Toast.Wpf
{
    public partial class ToastWindow : Window
    {
        private readonly Action _onClick;
        private readonly Action _onClosed;
        private DispatcherTimer _timer;
        private readonly double _duration;
        private readonly string _screenLocation;
        /// <summary>
        /// Whole seconds left before the slide-out; only ticks that arrive while not suspended
        /// count down.
        /// </summary>
        private int _remainingSeconds;
        /// <summary>
        /// True while the mouse is over the window, so ticks during a hover are skipped rather than
        /// counted.
        /// </summary>
        private bool _timerSuspended;

        public ToastWindow(string title, List<string> messages, string color, string screenLocation, double durationInSeconds, Action onClick = null, Action onClosed = null)
        {
            InitializeComponent();
            _onClick = onClick;
            _onClosed = onClosed;

            _duration = durationInSeconds;
            _screenLocation = screenLocation;
            // Hooking Closed runs the callback on every close, whether from timeout or click.
            Closed += (s, e) => _onClosed?.Invoke();

            // Set title
            TitleBlock.Text = title;

            // Set messages bullet-style
            MessageList.ItemsSource = messages;

            try
            {
                // ConvertFromString accepts color names or hex strings such as "#FF336699"; any
                // failure lands in the catch below.
                ToastBorder.Background = (Brush)new BrushConverter().ConvertFromString(color);
            }
            catch
            {
                ToastBorder.Background = Brushes.Black;
            }

            // Setup and trigger slide animation
            Loaded += (s, e) =>
            {
                var slideInStoryboard = (Storyboard)Resources["ToastShowAnimation"];
                // Only the second child of each storyboard is cast and retargeted, and its From
                // and To are set before the storyboard begins.
                var slideInAnimation = (DoubleAnimation)slideInStoryboard.Children[1];

                var slideOutStoryboard = (Storyboard)Resources["ToastHideAnimation"];
                var slideOutAnimation = (DoubleAnimation)slideOutStoryboard.Children[1];

                // A location containing "right", such as "topright", slides in from +300 and out
                // to +300; all others use -300.
                if (_screenLocation.ToLower().Contains("right"))
                {
                    slideInAnimation.From = 300;
                    slideInAnimation.To = 0;

                    slideOutAnimation.From = 0;
                    slideOutAnimation.To = 300;
                }
                else // left or center
                {
                    slideInAnimation.From = -300;
                    slideInAnimation.To = 0;

                    slideOutAnimation.From = 0;
                    slideOutAnimation.To = -300;
                }

                slideInStoryboard.Begin();

                StartAutoClose();
            };

            MouseEnter += ToastWindow_MouseEnter;
            MouseLeave += ToastWindow_MouseLeave;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PositionToast();
            StartAutoClose();
        }

        private void StartAutoClose()
        {
            // Stopping any earlier timer lets a repeat call restart the countdown instead of
            // leaving two timers running.
            _timer?.Stop();
            // Rounded up to whole ticks: 2.5 seconds gives 3 ticks, about three seconds; 0 gives
            // 0, the first tick makes it -1, and the toast leaves after about one second.
            _remainingSeconds = (int)Math.Ceiling(_duration);

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) =>
            {
                if (_timerSuspended)
                    return;

                _remainingSeconds--;

                if (_remainingSeconds <= 0)
                {
                    var slideOutStoryboard = (Storyboard)Resources["ToastHideAnimation"];
                    var slideOutAnimation = (DoubleAnimation)slideOutStoryboard.Children[1];

                    if (_screenLocation.ToLower().Contains("right"))
                    {
                        slideOutAnimation.From = 0;
                        slideOutAnimation.To = 300;
                    }
                    else
                    {
                        slideOutAnimation.From = 0;
                        slideOutAnimation.To = -300;
                    }

                    // Close waits for the slide-out to finish, so the window is not removed
                    // mid-animation.
                    slideOutStoryboard.Completed += (sender, args) => Close();
                    slideOutStoryboard.Begin();

                    // Stopping here keeps later ticks from starting the slide-out again.
                    _timer.Stop();
                }
            };
            _timer.Start();
        }

        private void PositionToast()
        {
            var screen = SystemParameters.WorkArea;

            // Only exact lowercase names match; "center" or any unknown value lands at bottom
            // right, 20 pixels inside the work area.
            switch (_screenLocation.ToLower())
            {
                case "topleft":
                    Left = screen.Left + 20;
                    Top = screen.Top + 20;
                    break;
                case "topright":
                    Left = screen.Right - Width - 20;
                    Top = screen.Top + 20;
                    break;
                case "bottomleft":
                    Left = screen.Left + 20;
                    Top = screen.Bottom - Height - 20;
                    break;
                case "bottomright":
                default:
                    Left = screen.Right - Width - 20;
                    Top = screen.Bottom - Height - 20;
                    break;
            }
        }

        private void ToastWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            _timerSuspended = true;
        }

        private void ToastWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            _timerSuspended = false;
        }

        private void ToastWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Stopped here too, as a click while hovered leaves the tick skipping forever.
            _timer?.Stop();
            _onClick?.Invoke();
            Close();
        }
    }
}
