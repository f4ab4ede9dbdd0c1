/*
 * Title bar control that turns its minimize, maximize, close and download button clicks into
 * bubbling routed events, so an ancestor such as the hosting window can handle them through
 * AddHandler or the event wrappers. UpdateDownloadButton shows or hides the download button and
 * its spinner from a count of active downloads and an optional in-progress flag. It can be called
 * from any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Soldenix.Tools.SelleTra.UIContainers
{
    /// <summary>
    /// Interaction logic for WindowHeader.xaml
    /// </summary>
    public partial class WindowHeader : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor element handle these events, not only code that
        /// subscribes on the header itself.
        /// </summary>
        public static readonly RoutedEvent MinimizeButtonClickEvent =
            EventManager.RegisterRoutedEvent("MinimizeButtonClick",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowHeader));
        
        public static readonly RoutedEvent MaximizeButtonClickEvent =
            EventManager.RegisterRoutedEvent("MaximizeButtonClick",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowHeader));
        
        public static readonly RoutedEvent CloseButtonClickEvent =
            EventManager.RegisterRoutedEvent("CloseButtonClick",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowHeader));
        
        public static readonly RoutedEvent DownloadButtonClickEvent =
            EventManager.RegisterRoutedEvent("DownloadButtonClick",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowHeader));

        /// <summary>
        /// The wrappers map += and -= onto AddHandler and RemoveHandler for the routed event
        /// registered above.
        /// </summary>
        public event RoutedEventHandler MinimizeButtonClick
        {
            add { AddHandler(MinimizeButtonClickEvent, value); }
            remove { RemoveHandler(MinimizeButtonClickEvent, value); }
        }
        
        public event RoutedEventHandler MaximizeButtonClick
        {
            add { AddHandler(MaximizeButtonClickEvent, value); }
            remove { RemoveHandler(MaximizeButtonClickEvent, value); }
        }
        
        public event RoutedEventHandler CloseButtonClick
        {
            add { AddHandler(CloseButtonClickEvent, value); }
            remove { RemoveHandler(CloseButtonClickEvent, value); }
        }

        public event RoutedEventHandler DownloadButtonClick
        {
            add { AddHandler(DownloadButtonClickEvent, value); }
            remove { RemoveHandler(DownloadButtonClickEvent, value); }
        }

        public WindowHeader()
        {
            InitializeComponent();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // A fresh event is raised with the header as source; the original button click is not
            // forwarded, so handlers see the header rather than the button.
            this.RaiseEvent(new RoutedEventArgs(MinimizeButtonClickEvent));
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(MaximizeButtonClickEvent));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(CloseButtonClickEvent));
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(DownloadButtonClickEvent));
        }

        /// <summary>
        /// Example: (3, false) shows the button without the spinner, and (3) or (3, true) shows
        /// both. A count of 0 hides both whatever the flag, because the count is checked first.
        /// </summary>
        public void UpdateDownloadButton(int activeDownloads, bool? downloadsInProgress = null)
        {
            // Ensure we're on the UI thread
            if (!this.Dispatcher.CheckAccess())
            {
                // Re-enters on the dispatcher with the same arguments when called from a worker
                // thread.
                this.Dispatcher.BeginInvoke(new Action(() => UpdateDownloadButton(activeDownloads, downloadsInProgress)));
                return;
            }

            // Show download button only when downloads are active
            if (activeDownloads > 0)
            {
                downloadBtn.Visibility = Visibility.Visible;
                
                // Show spinner only when downloads are actually in progress (not just when toasts are visible)
                bool shouldShowSpinner = downloadsInProgress ?? (activeDownloads > 0);
                // With no flag passed, the spinner follows the count alone, which is always
                // positive inside this branch.
                downloadSpinner.Visibility = shouldShowSpinner ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                downloadSpinner.Visibility = Visibility.Collapsed;
                downloadBtn.Visibility = Visibility.Collapsed;
            }
        }
    }
}
