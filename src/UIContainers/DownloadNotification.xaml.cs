/*
 * Shows a stack of download progress cards and keeps the window header's download button in step
 * with them. StartDownload issues an id, puts a new card at the top and records it in
 * _activeDownloads, and callers then report progress and completion by that id. When a card
 * closes, the control either asks MainWindow to cancel the download or clears MainWindow's private
 * download collections through reflection, then fades the card out and drops it. After each change
 * the header text, the card dividers and the header button are refreshed. The button is reached
 * through a WindowHeader found in the logical tree or, failing that, through MainWindow's
 * UpdateDownloadButtonStatus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Linq;
using Soldenix.Tools.SelleTra.Containers;

namespace Soldenix.Tools.SelleTra.UIContainers
{
    public partial class DownloadNotification : UserControl
    {
        /// <summary>
        /// The last id handed out. It is never reset, so ids are not reused while this control
        /// lives.
        /// </summary>
        private int _downloadCounter = 0;
        /// <summary>
        /// Holds the cards on show, keyed by download id. Completed cards stay here until they are
        /// removed, so the header counts them too.
        /// </summary>
        private Dictionary<int, DownloadProgressToast> _activeDownloads = new Dictionary<int, DownloadProgressToast>();

        public DownloadNotification()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run on the UI thread, because it changes ToastContainer directly without the
        /// dispatcher check the other methods use. The pre-increment makes the first id 1.
        /// </summary>
        public int StartDownload(string pillName, string demoName, string demoVersion)
        {
            var downloadId = ++_downloadCounter;
            var toast = new DownloadProgressToast(downloadId, pillName, demoName, demoVersion);

            toast.ToastClosed += Toast_Closed;
            toast.DownloadCompleted += Toast_DownloadCompleted;
            // Index 0 puts the newest card at the top of the stack. UpdateDividers relies on this
            // order.
            ToastContainer.Children.Insert(0, toast);
            toast.FadeIn();
            _activeDownloads[downloadId] = toast;
            // Brings the panel back even if the close button had hidden it.
            this.Visibility = Visibility.Visible;
            UpdateNotificationHeader();
            UpdateDividers();

            return downloadId;
        }

        /// <summary>
        /// Clears every divider, then shows one on each card except the last, so only the gaps
        /// between cards are marked. For example, with 3 cards, indexes 0 and 1 get a divider and
        /// index 2 does not.
        /// </summary>
        private void UpdateDividers()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateDividers));
                return;
            }

            int count = ToastContainer.Children.Count;
            foreach (var child in ToastContainer.Children)
            {
                if (child is DownloadProgressToast toast)
                {
                    toast.ShowDivider(false);
                }
            }

            if (count > 1)
            {
                for (int i = 0; i < count - 1; i++)
                {
                    var toast = ToastContainer.Children[i] as DownloadProgressToast;
                    if (toast != null)
                    {
                        toast.ShowDivider(true);
                    }
                }
            }
        }

        /// <summary>
        /// Ids that are unknown or already removed are ignored, so progress reports that arrive
        /// late do nothing.
        /// </summary>
        public void UpdateDownloadProgress(int downloadId, double progress)
        {
            if (!_activeDownloads.ContainsKey(downloadId))
                return;

            _activeDownloads[downloadId].UpdateProgress(progress);
        }

        /// <summary>
        /// There are three paths. Without a MainWindow, the card is only removed. On a
        /// cancellation, MainWindow is asked to cancel and the card is removed. Otherwise,
        /// MainWindow's collections are cleared and its button is refreshed before the card goes.
        /// </summary>
        private void Toast_Closed(object sender, DownloadEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow == null)
            {
                RemoveToast(e.DownloadId);
                return;
            }

            if (e.IsCancellation)
            {
                mainWindow.CancelDownload(e.DownloadId);
                RemoveToast(e.DownloadId);
                return;
            }
            
            CleanupDownloadMappings(mainWindow, e.DownloadId);
            UpdateDownloadButtonStatusAsync(mainWindow);
            RemoveToast(e.DownloadId);
        }

        /// <summary>
        /// Reads MainWindow's private fields by name. If a field is renamed, missing or of another
        /// type, the method quietly does nothing, so those names must stay in step with MainWindow.
        /// </summary>
        private void CleanupDownloadMappings(MainWindow mainWindow, int downloadId)
        {
            var downloadToastMappingField = mainWindow.GetType().GetField("_downloadToastMapping",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (downloadToastMappingField == null)
                return;

            var mapping = downloadToastMappingField.GetValue(mainWindow) as Dictionary<DemoVersionInfo, int>;
            if (mapping == null)
                return;

            // Finds the version mapped to this id. When no entry matches, the default pair's key
            // is null and the method stops.
            var versionToRemove = mapping.FirstOrDefault(x => x.Value == downloadId).Key;
            if (versionToRemove == null)
                return;

            // The version leaves both the mapping and the currently-downloading set, so neither
            // still lists it.
            mapping.Remove(versionToRemove);

            var currentlyDownloadingField = mainWindow.GetType().GetField("_currentlyDownloading",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (currentlyDownloadingField != null)
            {
                var currentlyDownloading = currentlyDownloadingField.GetValue(mainWindow) as HashSet<DemoVersionInfo>;
                currentlyDownloading?.Remove(versionToRemove);
            }
        }

        /// <summary>
        /// The work is queued at Background priority, so it runs after the dispatcher's pending
        /// higher-priority work. If a public UpdateDownloadButtonStatus is found, it is called
        /// directly. Otherwise a non-public one is invoked through reflection.
        /// </summary>
        private void UpdateDownloadButtonStatusAsync(MainWindow mainWindow)
        {
            mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                var updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (updateMethod != null)
                {
                    mainWindow.UpdateDownloadButtonStatus();
                    return;
                }

                updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (updateMethod != null)
                {
                    updateMethod.Invoke(mainWindow, null);
                }
            }));
        }

        private void Toast_DownloadCompleted(object sender, DownloadEventArgs e)
        {
            // The header text is refreshed with the button, so it says completed once no card is
            // running.
            UpdateNotificationHeader();
        }

        /// <summary>
        /// Queued rather than run at once, so callers on any thread can report completion; the
        /// cards are looked up in the queued work, on the UI thread. Exceptions in the queued work
        /// are swallowed, so a card removed before it runs does not bring down the dispatcher.
        /// </summary>
        public void MarkDownloadComplete(int downloadId)
        {
            // Normal priority puts the update ahead of the Background-priority button refreshes
            // that other paths queue.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (!_activeDownloads.ContainsKey(downloadId))
                    return;

                try
                {
                    _activeDownloads[downloadId].MarkAsCompleted();
                    UpdateHeaderSpinnerVisibility();
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Hops to the UI thread when called from elsewhere. Examples of the header text: one
        /// running card gives "1 download in progress", three finished cards give "3 downloads
        /// completed", and no cards give "There is no download in progress".
        /// </summary>
        private void UpdateNotificationHeader()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateNotificationHeader));
                return;
            }

            int totalDownloads = _activeDownloads.Count;
            bool hasActiveDownloads = HasActiveDownloads();

            // The plural "s" is added for any count other than 1. The "in progress" or "completed"
            // suffix depends only on whether any card is unfinished.
            var headerText = totalDownloads > 0 
                ? $"{totalDownloads} download{(totalDownloads == 1 ? "" : "s")}" + (hasActiveDownloads ? " in progress" : " completed")
                : "There is no download in progress";

            downloadsHeaderText.Text = headerText;

            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                // When no WindowHeader is found, the button is refreshed through MainWindow
                // instead, queued at Background priority.
                var headerControl = FindWindowHeader(mainWindow);
                if (headerControl != null)
                {
                    headerControl.UpdateDownloadButton(totalDownloads, hasActiveDownloads);
                }
                else
                {
                    mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        var updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                        if (updateMethod != null)
                        {
                            mainWindow.UpdateDownloadButtonStatus();
                            return;
                        }

                        updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        if (updateMethod != null)
                        {
                            updateMethod.Invoke(mainWindow, null);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Passes the same count and active flag to the header button as UpdateNotificationHeader
        /// does. Its MainWindow fallback runs at once, not queued. It has no dispatcher check, so
        /// it is meant to be called from the UI thread.
        /// </summary>
        private void UpdateHeaderSpinnerVisibility()
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow == null)
                return;

            var headerControl = FindWindowHeader(mainWindow);
            if (headerControl != null)
            {
                int totalDownloads = _activeDownloads.Count;
                bool hasActiveDownloads = HasActiveDownloads();
                headerControl.UpdateDownloadButton(totalDownloads, hasActiveDownloads);
            }
            else
            {
                var updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (updateMethod != null)
                {
                    mainWindow.UpdateDownloadButtonStatus();
                    return;
                }

                updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (updateMethod != null)
                {
                    updateMethod.Invoke(mainWindow, null);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one card is not completed. An empty dictionary gives false.
        /// </summary>
        private bool HasActiveDownloads()
        {
            foreach (var toast in _activeDownloads.Values)
            {
                if (!toast.IsCompleted)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches only two levels of the logical tree: the window's children and their children.
        /// A WindowHeader nested deeper is not found, and the callers fall back to MainWindow.
        /// Children that are not DependencyObjects, such as plain content objects, are skipped.
        /// </summary>
        private WindowHeader FindWindowHeader(Window window)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(window))
            {
                if (child is WindowHeader header)
                    return header;

                if (child is DependencyObject depChild)
                {
                    foreach (var grandChild in LogicalTreeHelper.GetChildren(depChild))
                    {
                        if (grandChild is WindowHeader innerHeader)
                            return innerHeader;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only hides the panel. The cards and their downloads stay in _activeDownloads.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Marshals itself onto the UI thread and ignores unknown ids. The card stays in the
        /// dictionary while it fades out.
        /// </summary>
        public void RemoveToast(int downloadId)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => RemoveToast(downloadId)));
                return;
            }

            if (!_activeDownloads.ContainsKey(downloadId))
                return;

            var toast = _activeDownloads[downloadId];

            toast.FadeOut(() =>
            {
                // The card leaves both the container and the dictionary before the header and the
                // dividers are refreshed, so the counts no longer include it.
                ToastContainer.Children.Remove(toast);
                _activeDownloads.Remove(downloadId);
                UpdateNotificationHeader();
                UpdateDividers();

                // Once the last card is gone, the panel collapses and the header button is
                // refreshed twice: at once through UpdateHeaderSpinnerVisibility, and again in
                // work queued on MainWindow's dispatcher.
                if (_activeDownloads.Count == 0)
                {
                    this.Visibility = Visibility.Collapsed;
                    UpdateHeaderSpinnerVisibility();

                    var mainWindow = Window.GetWindow(this) as MainWindow;
                    if (mainWindow != null)
                    {
                        mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            var updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                            if (updateMethod != null)
                            {
                                mainWindow.UpdateDownloadButtonStatus();
                                return;
                            }

                            updateMethod = mainWindow.GetType().GetMethod("UpdateDownloadButtonStatus",
                                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                            if (updateMethod != null)
                            {
                                updateMethod.Invoke(mainWindow, null);
                            }
                        }));
                    }
                }
            });
        }
    }
}
