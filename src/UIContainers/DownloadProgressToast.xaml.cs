/*
 * Shows one download as a toast card with a bouncing icon, a status line and a progress bar whose
 * width follows the percentage passed to UpdateProgress. Progress updates are filtered and then
 * applied on the UI thread at background priority. Reaching 99.9 percent, or calling
 * MarkAsCompleted directly, switches the card to a finished look, raises DownloadCompleted and
 * starts a three-second timer that raises ToastClosed. The close button stops the animation and
 * any pending timer, then raises ToastClosed and flags it as cancelled when the card had not
 * completed. The control is its own DataContext, so its text properties reach the view through
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Soldenix.Tools.SelleTra.UIContainers
{
   public partial class DownloadProgressToast : UserControl, INotifyPropertyChanged
        {
        #region Fields
        /// <summary>
        /// Taken from the control's own resources rather than built in code; it starts in the
        /// constructor and stops on completion or close.
        /// </summary>
        private Storyboard _bouncingAnimation;
        /// <summary>
        /// Exists only between completion and close; stopping and clearing it on a manual close
        /// keeps the auto-close from raising ToastClosed a second time.
        /// </summary>
        private DispatcherTimer _timer;
        private string _statusText;
        private string _progressLabel;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        public int DownloadId { get; private set; }
        /// <summary>
        /// Changes here raise no notification; UpdateProgress stores the new value before touching
        /// the UI, so the next call's filter compares against it.
        /// </summary>
        public double Progress { get; private set; }
        /// <summary>
        /// Uses the same 99.9 threshold that UpdateProgress uses to trigger completion; the close
        /// button reads it to decide whether closing counts as cancelling.
        /// </summary>
        public bool IsCompleted => Progress >= 99.9;
        #endregion

        #region Events
        public event EventHandler<DownloadEventArgs> ToastClosed;
        public event EventHandler<DownloadEventArgs> DownloadCompleted;
        private string _progressTxt = "0%";

        /// <summary>
        /// Notifies only on a real change, so assigning the same text again does not refresh
        /// bindings; MarkAsCompleted reads this value to find the prefix.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusText)));
                }
            }
        }

        public string ProgressLabel
        {
            get => _progressLabel;
            set
            {
                if (_progressLabel != value)
                {
                    _progressLabel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressLabel)));
                }
            }
        }

        public string ProgressTxt
        {
            get => _progressTxt;
            set
            {
                if (_progressTxt != value)
                {
                    _progressTxt = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressTxt)));
                }
            }
        }
        #endregion

        #region Constructor
        public DownloadProgressToast()
        {
            InitializeComponent();
            InitializeAnimation();
            // Bindings that name no explicit source then resolve against this control's own
            // properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Chains to the default constructor first, so the animation is already running when the
        /// texts are set; the "Downloading " prefix is what MarkAsCompleted later swaps out.
        /// </summary>
        public DownloadProgressToast(int downloadId, string pillName, string demoName, string demoVersion) : this()
        {
            DownloadId = downloadId;
            StatusText = $"Downloading {pillName}";
            ProgressLabel = $"{demoVersion} : {demoName}";
            CloseButton.Tag = downloadId;

            // Initialize progress to 0
            Progress = 0;
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Sets the visibility of the divider line based on whether it is the last toast.
        /// </summary>
        /// <param name="show">True to show the divider line, false to hide it.</param>
        public void ShowDivider(bool show)
        {
            // Callers may be on any thread: the call is re-queued onto the dispatcher and this
            // invocation returns at once.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => ShowDivider(show)));
                return;
            }

            DividerLine.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

      

        private void InitializeAnimation()
        {
            // Retargets the shared storyboard at DownloadIcon before starting it, so the bounce
            // runs from construction until completion or close.
            _bouncingAnimation = Resources["BouncingAnimation"] as Storyboard;
            Storyboard.SetTarget(_bouncingAnimation, DownloadIcon);
            _bouncingAnimation.Begin();
        }
        #endregion

        #region Event Handlers
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Read before anything else changes: a card below 99.9 percent is reported as
            // cancelled, and a completed one as a plain close.
            bool isCancelled = !IsCompleted;

            // Stop any running animation and timer to prevent race conditions
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            _bouncingAnimation.Stop();

            // Notify that we're closing - directly close regardless of progress
            ToastClosed?.Invoke(this, new DownloadEventArgs(DownloadId, isCancelled));
        }

        /// <summary>
        /// Called only from the auto-close timer after completion, so it always reports the close
        /// as not cancelled.
        /// </summary>
        private void RaiseToastClosedEvent()
        {
            // Stop any running animation and timer to prevent race conditions
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            _bouncingAnimation.Stop();
            ToastClosed?.Invoke(this, new DownloadEventArgs(DownloadId, false));
        }

        private void CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover turns the close icon red, and MouseLeave restores the grey.
            CloseButtonPath.Stroke = new BrushConverter().ConvertFrom("#FF3333") as SolidColorBrush;
        }

        private void CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseButtonPath.Stroke = new BrushConverter().ConvertFrom("#9CA3AF") as SolidColorBrush;
        }
        #endregion

        #region Animation Methods
        /// <summary>
        /// Setting opacity to 0 first avoids a flash when the grid was already visible before the
        /// animation starts.
        /// </summary>
        public void FadeIn()
        {
            // Start with opacity 0 and animate to 1
            ToastGrid.Opacity = 0;

            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(0.3))
            };

            ToastGrid.BeginAnimation(OpacityProperty, animation);
        }

        public void FadeOut(Action onCompleted)
        {
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.3))
            };

            // The callback runs once the 0.3 second fade ends, so the caller acts only after the
            // card is invisible.
            animation.Completed += (s, e) => { onCompleted?.Invoke(); };
            ToastGrid.BeginAnimation(OpacityProperty, animation);
        }
        #endregion

        #region Download Progress Methods
        public void UpdateProgress(double progress)
        {
            // A change under half a percent is dropped unless the new value is 99.5 or more, so
            // the final steps always get through. Example: stored 40.2 and new 40.6 differ by 0.4
            // and are skipped, while 40.8 is applied.
            if (Math.Abs(Progress - progress) < 0.5 && progress < 99.5)
            {
                return; // Skip minor updates to reduce UI thread load
            }
            // Store latest progress
            Progress = progress;
            // Use low priority to prevent blocking UI
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // The closure uses the captured progress argument, not the field. The width is
                // left alone while ActualWidth is 0, before layout; otherwise 45 percent of a
                // 200-pixel container gives a 90-pixel bar.
                try
                {
                    // Set width based on progress percentage
                    if (ProgressBarContainer.ActualWidth > 0)
                    {
                        ProgressBar.Width = (progress / 100.0) * ProgressBarContainer.ActualWidth;
                    }

                    // Update label text
                    ProgressTxt = $"{Math.Round(progress)}%";

                    // If download is complete, update UI
                    if (progress >= 99.9)
                    {
                        // Ensure progress bar is fully extended
                        ProgressBar.Width = ProgressBarContainer.ActualWidth;
                        // Replaces the rounded text so a finished card always reads 100% before
                        // MarkAsCompleted hides the progress elements.
                        ProgressTxt = "100%";

                        // Mark as completed
                        MarkAsCompleted();
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        public void MarkAsCompleted()
        {
            // Re-queues itself onto the UI thread when called from elsewhere, because it changes
            // visuals and creates a DispatcherTimer.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(MarkAsCompleted));
                return;
            }

            // Change status text
            string currentText = StatusText;
            string baseText;
            // Example: "Downloading X" becomes "Downloaded X", and text without either prefix gets
            // "Downloaded " put in front.
            if (currentText.StartsWith("Downloading "))
            {
                baseText = currentText.Substring("Downloading ".Length);   // remove "Downloading " prefix
            }
            else if (currentText.StartsWith("Downloaded "))
            {
                // Returning here makes repeated calls harmless, so DownloadCompleted fires and the
                // auto-close timer starts only once per card.
                return;   // already marked
            }
            else
            {
                baseText = currentText; // no prefix, take as is
            }

            StatusText = $"Downloaded {baseText}";
            // A card marked complete counts as completed even when no progress came, as for a
            // version that was already installed.
            Progress = 100;

            // Hide progress label and hide progress bar
            ProgressText.Visibility = Visibility.Collapsed;
            ProgressBarContainer.Visibility = Visibility.Collapsed;

            // Stop bouncing animation
            _bouncingAnimation.Stop();

            // Set download icon to green
            DownloadIcon.Stroke = new BrushConverter().ConvertFrom("#10B981") as SolidColorBrush;

            // Notify completion
            DownloadCompleted?.Invoke(this, new DownloadEventArgs(DownloadId, false));

            // Auto-close after a few seconds
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(3)
            };

            // Three seconds after completion the tick stops the timer and raises ToastClosed as
            // not cancelled, unless the close button has already stopped it.
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                RaiseToastClosedEvent();
            };

            _timer.Start();
        }
        #endregion
    }
}
