/*
 * Runs the main window of a demo browser: it loads server demos in the background, shows them in
 * groups, downloads demo versions and tracks their progress in toasts, and can install this exe
 * into a fixed Program Files folder on exit. On load, CheckIfToCopy compares the running exe with
 * the installed copy, the demo grid is hidden, and WebOps.PopulateData runs on a worker task whose
 * completion events come back through the Dispatcher. A download click subscribes to the chosen
 * version's events, records it in _currentlyDownloading, maps it to a toast id in
 * _downloadToastMapping and calls Download on another task. That version's progress, launch,
 * completion and error events then update both collections and the toasts on the UI thread.
 * Closing shows the install prompt only when a copy is needed and some install status changed; the
 * Yes path copies files, writes a config, makes shortcuts and removes older registry entries and
 * folders before ending the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Interop;

using System.IO;

using System.Windows.Controls.Primitives;
using Soldenix.Tools.SelleTra.UIContainers;
using Soldenix.Tools.SelleTra.Containers;
using Soldenix.Tools.SelleTra.Operations;
using System.Xml.Linq;
using Soldenix.Tools.SelleTra.Properties;

namespace Soldenix.Tools.SelleTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Download management fields
        private Dictionary<DemoVersionInfo, int> _downloadToastMapping = new Dictionary<DemoVersionInfo, int>();
        /// <summary>
        /// Versions whose download is in flight; a second click on one of them shows an alert toast
        /// instead of a second download. Entries leave on launch, completion, error or cancel,
        /// while _downloadToastMapping keeps a completed entry until launch, error or cancel
        /// removes it.
        /// </summary>
        private HashSet<DemoVersionInfo> _currentlyDownloading = new HashSet<DemoVersionInfo>();
      #region ctor
      /// <summary>
      /// Set to true by CheckIfToCopy when the installed exe is missing or differs from the running
      /// one; closeBtn_Click reads it to decide whether to offer the install prompt.
      /// </summary>
      bool _tocopy;
      /// <summary>
      /// The selected demo: its Name labels download toasts and it is the DataContext of demosGrid.
      /// </summary>
      Demo _runnableDemo;
      /// <summary>
      /// The version from the latest download click; a later click overwrites it, so the event
      /// handlers below work from their sender instead.
      /// </summary>
      DemoVersionInfo _runnableDemoVersion;
      /// <summary>
      /// Server demo groups ordered by DisplayOrder; stays null until a successful load, which
      /// closeBtn_Click checks before using it.
      /// </summary>
      List<ServerDemo> _serverDemoList;

      public MainWindow()
      {
         InitializeComponent();
         // Caps the height at the primary screen's maximized height, so a maximized window stays
         // inside that area.
         this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

         var spinner = Properties.Resources.spinner;
         // The spinner plays while demosGrid is hidden during loading.
         progControl.Play(spinner);
         
         // Subscribe to download button click
         windowHeader.DownloadButtonClick += windowHeader_DownloadButtonClick;
         // The copy check and the data load wait until the window has loaded.
         this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
      }
      #endregion

      /// <summary>
      /// Check if the demo explorer need to be copied, If yes, copy the demo explorer
      /// </summary>
      void CheckIfToCopy()
      {
         // Any exception here, such as an unreadable file, is swallowed and leaves _tocopy as it
         // was, so a failed check offers no install.
         try
         {
            string currentFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // When RegistryOps.CheckIf64 returns true the 32-bit Program Files folder is used;
            // YesButton_Click builds the same path, so both must change together.
            string programFilesPath = RegistryOps.CheckIf64() ? Environment.GetEnvironmentVariable("ProgramFiles(x86)") : Environment.GetEnvironmentVariable("ProgramFiles");
            programFilesPath = System.IO.Path.Combine(programFilesPath, "SOLDENIX", "VelteNor", "Demos", "DemoExplorer");
            string architectureDemoExplorerPath = System.IO.Path.Combine(programFilesPath, "SelleTra.exe");

            // If running from destination, skip copying
            if (currentFile == architectureDemoExplorerPath)
            {
               // Running from the installed exe means there is nothing to copy.
               return;
            }

            // Trigger copy if folder does not exist
            if (!System.IO.Directory.Exists(programFilesPath))
            {
               _tocopy = true;
               return;
            }

            // Trigger copy if EXE does not exist
            if (!System.IO.File.Exists(architectureDemoExplorerPath))
            {
               _tocopy = true;
               return;
            }

            // Compare the running executable with the installed copy
            string destinationFileHash = "";
            // Both exes are read whole and hashed with SHA-256; the hex strings are compared with
            // hyphens removed, so "AB-CD" becomes "ABCD".
            byte[] bytes = File.ReadAllBytes(currentFile);
            string currentFileHash = "";
            using (var sha256 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
               currentFileHash = BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", String.Empty);

            bytes = File.ReadAllBytes(architectureDemoExplorerPath);
            using (var sha256 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
               destinationFileHash = BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", String.Empty);

            // Equal hashes leave _tocopy false.
            if (destinationFileHash != currentFileHash)
            {
               _tocopy = true;
               return;
            }
         }
         catch { }
      }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
         // The copy check runs synchronously on the UI thread before the grid is hidden.
         CheckIfToCopy();
         ShowProgress();
         
            Task.Factory.StartNew(() =>
            {
            WebOps webOps = new WebOps();
            // Handlers are attached before PopulateData starts, so a completion raised during that
            // call is not missed.
            webOps.FlashCompleted += WebOps_FlashCompleted;
            webOps.ProgressCompleted += WebOps_ProgressCompleted;
            webOps.PopulateData();
         });
        
      }

      private void WebOps_ProgressCompleted(object sender, EventArgs e)
      {
         // This handler runs on the worker task; ShowProgress goes through the Dispatcher itself,
         // so it can be called here.
         ShowProgress(true);
         this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
         {
            // The event argument is expected to be CompletedArgs.
            var eventArg = e as CompletedArgs;

            //Shows the error window if there are any errors during initialization
            if (!eventArg.Success)
            {
                // On failure an error window replaces the main window and nothing is bound.
                var errWindow = new ErrorWindow(eventArg.ErrorMessage);
                errWindow.Show();
                this.Close();
                return;
            }
            foreach (ServerDemo serverDemo in eventArg.ServerDemos)
            {
               foreach (var demo in serverDemo.Demos)
               {
                  if (demo.Versions == null) continue;

                  foreach (var version in demo.Versions)
                  {
                     // Install state is refreshed for every version before binding, so the list
                     // shows current status.
                     version.CheckIfInstalled();
                  }
               }
            }
            
            // Groups are ordered by DisplayOrder, and only the first group's demos are reordered
            // below.
            _serverDemoList = eventArg.ServerDemos.OrderBy(ed => ed.DisplayOrder).ToList();
            // Demos with a non-zero DemoOrder come first, by DemoOrder, then those with order 0,
            // by Name; orders 2, 0 "B", 1, 0 "A" give 1, 2, "A", "B".
            var searchDemo = _serverDemoList.FirstOrDefault().Demos.Where(d=>d.DemoOrder!=0)?.ToList();
            var sortedDemos = searchDemo?.OrderBy(o => o.DemoOrder).ToList();
            var defaultDemos= _serverDemoList.FirstOrDefault().Demos.Where(d => d.DemoOrder == 0)?.ToList();
            var defaultSortedDemos = defaultDemos?.OrderBy(o => o.Name).ToList();
            sortedDemos.AddRange(defaultSortedDemos);
            _serverDemoList.FirstOrDefault().Demos = sortedDemos;
            // The first group opens expanded.
            _serverDemoList.FirstOrDefault().IsExpanded = true;
            editionsPanel.ItemsSource = _serverDemoList;
            // Selects the first demo of the first group as if it were clicked; Items[0] is a
            // ServerDemo, so the pill takes its Edition from the ServerDemo branch.
            EditionGroupContainer_DemoClicked(editionsPanel.Items[0], 
               new Controls.DemoClickedArg() 
               { 
                  Demo = _serverDemoList.FirstOrDefault().Demos.FirstOrDefault()
               });
         }));
         
      }

      private void WebOps_FlashCompleted(object sender, EventArgs e)
      {
         // Flashing touches the window, so it is marshalled from the worker task to the UI thread.
         this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
         {
            FlashWindow.Flash(this);
         }));
      }

        #region events
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try
                {
                    // DragMove can throw when the left button is no longer pressed; the empty
                    // catch keeps that from ending the app.
                    this.DragMove();
                }
                catch { }
            }
        }

        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
         // The install prompt appears only when a copy is needed and at least one version's
         // install status has changed; otherwise the app exits.
         if (_tocopy)
         {
            if (_serverDemoList != null && _serverDemoList.Any(s => s.Demos.Any(v => (v.Versions != null && v.Versions.Any(ver => ver.IsInstallStatusChanged)))))
            {
               ExeCopyGrid.Visibility = Visibility.Visible;
               return;
            }
         }
         Application.Current.Shutdown();
         // Ends the process at once, including any download task still running.
         Environment.Exit(0);
        }

        private void maxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                // Restoring sets a fixed 920 by 600 size, and the button style is swapped between
                // the maxBtnStyle and restoreBtnStyle resources to match the new state.
                this.Height = 600;
                this.Width = 920;
                windowHeader.maxBtn.Style = System.Windows.Application.Current.Resources["maxBtnStyle"] as Style;
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                windowHeader.maxBtn.Style = System.Windows.Application.Current.Resources["restoreBtnStyle"] as Style;
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        private void submitTicketBtn_Click(object sender, RoutedEventArgs e)
        {
            // The link comes from the SprtTktLink application resource; the support text block
            // opens the same link.
            Process.Start(Application.Current.Resources["SprtTktLink"].ToString());
        }

      private void SupportBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         Process.Start(Application.Current.Resources["SprtTktLink"].ToString());
      }

      void ShowProgress(bool hide = false)
      {
         // Goes through the Dispatcher so any thread can call it; Hidden keeps the grid's layout
         // space, and hide true shows the grid again.
         this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
         {
            if (!hide)
            {
               demosGrid.Visibility = Visibility.Hidden;
            }
            else
            {
               demosGrid.Visibility = Visibility.Visible;
            }
         }));
      }

      private void MsgGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Clicking the message overlay dismisses it the same way OK does.
         OKButton_Click(null, null);
      }

      private void OKButton_Click(object sender, RoutedEventArgs e)
      {
         // Clears the message and hides both the message overlay and the install prompt; other
         // handlers call it with null arguments.
         msgBodyTxt.Text = "";
         ExeCopyGrid.Visibility = msgGrid.Visibility = Visibility.Hidden;
      }

      private void copyMsgBtn_Click(object sender, RoutedEventArgs e)
      {
         // The text is copied before OKButton_Click clears it.
         Clipboard.SetText(msgBodyTxt.Text);
         OKButton_Click(null, null);
      }

      private void EditionGroupContainer_Errored(object sender, EventArgs e)
      {
      }

      private void EditionGroupContainer_DemoInstalled(object sender, EventArgs e)
      {
      }

      private void EditionGroupContainer_DemoUninstalled(object sender, EventArgs e)
      {
      }

      private void NoButton_Click(object sender, RoutedEventArgs e)
      {
         // Declining the install exits without copying anything.
         Application.Current.Shutdown();
         Environment.Exit(0);
      }

      private void YesButton_Click(object sender, RoutedEventArgs e)
      {
         // Builds the install folder one level at a time, creating each missing level; each later
         // step has its own catch, so one failure does not stop the rest.
         string programFilesPath = RegistryOps.CheckIf64() ? Environment.GetEnvironmentVariable("ProgramFiles(x86)") : Environment.GetEnvironmentVariable("ProgramFiles");
         programFilesPath = System.IO.Path.Combine(programFilesPath, "SOLDENIX", "VelteNor");
         if (!System.IO.Directory.Exists(programFilesPath))
         {
            System.IO.Directory.CreateDirectory(programFilesPath);
         }
         //VelteNor\Demos
         programFilesPath = System.IO.Path.Combine(programFilesPath, "Demos");
         if (!System.IO.Directory.Exists(programFilesPath))
         {
            System.IO.Directory.CreateDirectory(programFilesPath);
         }
         //VelteNor\Demos\DemoExplorer
         programFilesPath = System.IO.Path.Combine(programFilesPath, "DemoExplorer");
         if (!System.IO.Directory.Exists(programFilesPath))
         {
            System.IO.Directory.CreateDirectory(programFilesPath);
         }
         var file = System.IO.Path.Combine(programFilesPath, "SelleTra.exe");
         // File.Copy overwrites an older exe at the destination, so the install always holds this
         // build.
         try { System.IO.File.Copy(System.Reflection.Assembly.GetExecutingAssembly().Location, file, true); } catch { };

         //Create config
         try { CreateConfig(file + ".config"); } catch { }

         //Copy SoldenixToolsUpdater
         file = System.IO.Path.Combine(programFilesPath, "SoldenixToolsUpdater.exe");
         // Embedded resource bytes are written over any existing file of that name.
         try { System.IO.File.WriteAllBytes(file, Soldenix.Tools.SelleTra.Properties.Resources.SoldenixToolsUpdater); } catch { }

         //Copy Expression dll
         file = System.IO.Path.Combine(programFilesPath, "Microsoft.Expression.Drawing.dll");
         try { System.IO.File.WriteAllBytes(file, Soldenix.Tools.SelleTra.Properties.Resources.Microsoft_Expression_Drawing); } catch { }
         
         //Copy Newtonsoft dll
         file = System.IO.Path.Combine(programFilesPath, "Newtonsoft.Json.dll");
         try { System.IO.File.WriteAllBytes(file, Soldenix.Tools.SelleTra.Properties.Resources.Newtonsoft_Json); } catch { }

         //Create desktop shortcut
         try { ShortCutOps.CreateDeskTopShortCut(System.IO.Path.Combine(programFilesPath, "SelleTra.exe")); } catch { };

         //Cleanup previous version
         var regPath = RegistryOps.CheckIf64() ? @"SOFTWARE\WOW6432Node" : @"SOFTWARE";
         // Comma-separated display names from application resources; empty entries are dropped, so
         // "a,,b" yields two names.
         var demoDisplayNames = Application.Current.Resources["DemoDisplayNames"].ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         try
         {
            regPath += @"\Microsoft\Windows\CurrentVersion\Uninstall";
            // This opens HKLM for writing, which requires elevation. Without it the outer catch
            // skips the whole registry cleanup.
            // Both keys are disposed when done, so no registry handle is left open.
            using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true))
            foreach (var subKeyName in regKey.GetSubKeyNames())
            {
               try
               {
                  // Each uninstall entry is opened read-only; it is deleted only when its
                  // Publisher equals one fixed value and its DisplayName is in the list. The inner
                  // catch lets one unreadable entry not stop the scan.
                  using (Microsoft.Win32.RegistryKey tempKey = regKey.OpenSubKey(subKeyName))
                  {
                     var publisher = tempKey.GetValue("Publisher")?.ToString();
                     if (publisher == null) continue;
                     if (publisher != "GrapeCity, Inc.") continue;

                     var displayName = tempKey.GetValue("DisplayName")?.ToString();
                     if (displayName == null) continue;

                     if (demoDisplayNames.Contains(displayName))
                     {
                        // The delete goes through the writable parent key and removes the entry
                        // with all its subkeys.
                        regKey.DeleteSubKeyTree(subKeyName);
                     }
                  }
               }
               catch { }
            }
         }
         catch { }

         //Cleanup Demo shortcuts
         try { System.IO.Directory.Delete(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\VelteNor Demos",true); } catch { };

         //Cleanup DemoExplorer from Program Files(x86)
         try
         {
            // Uses the same 32-bit or 64-bit choice as the new install path.
            var oldDemoExplorerFolder = RegistryOps.CheckIf64() ? Environment.GetEnvironmentVariable("ProgramFiles(x86)") : Environment.GetEnvironmentVariable("ProgramFiles");
            // This older location has no "SOLDENIX" segment, so it never matches the new install
            // folder built above.
            oldDemoExplorerFolder = System.IO.Path.Combine(oldDemoExplorerFolder, "VelteNor", "Demos", "DemoExplorer");
            System.IO.Directory.Delete(oldDemoExplorerFolder, true);
         }
         catch { }
         

         //Create Start Menu shortcut
         try {
            // The Start Menu folder deleted above is recreated here before the new shortcut goes
            // into it.
            System.IO.Directory.CreateDirectory(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\VelteNor Demos");
            ShortCutOps.CreateShortCut(System.IO.Path.Combine(programFilesPath, "SelleTra.exe"), @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\VelteNor Demos");
         }
         catch { };

         // The process ends after the install whether or not its steps succeeded.
         Application.Current.Shutdown();
         Environment.Exit(0);
      }

      void CreateConfig(string configFile)
      {
         // An existing config is left as is; only a missing one is written.
         if (!System.IO.File.Exists(configFile))
         {
            var configDoc = new XDocument();
            var configElement = new XElement("configuration");
            var sectionGroup = new XElement("configSections");
            // Registers the applicationSettings group and the Settings section, so the settings
            // written below are read from this file.
            var appGroup = new XElement("sectionGroup", new XAttribute("name", "applicationSettings"), new XAttribute("type", "System.Configuration.ApplicationSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            var section = new XElement("section", new XAttribute("name", "Soldenix.Tools.SelleTra.Properties.Settings"), new XAttribute("type", "System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"), new XAttribute("requirePermission", "false"));
            appGroup.Add(section);
            sectionGroup.Add(appGroup);
            configElement.Add(sectionGroup);

            var settings = new XElement("applicationSettings");
            var setting = new XElement("Soldenix.Tools.SelleTra.Properties.Settings");

            foreach (System.Configuration.SettingsProperty prop in Soldenix.Tools.SelleTra.Properties.Settings.Default.Properties)
            {
               // Each settings property becomes one setting holding its default value as a string;
               // a property X with default 1 gives a setting named X, serializeAs String, with
               // value 1.
               var conSet = new XElement("setting", new XAttribute("name", prop.Name), new XAttribute("serializeAs", "String"));
               var val = new XElement("value");
               val.Value = prop.DefaultValue.ToString();
               conSet.Add(val);
               setting.Add(conSet);
            }
            settings.Add(setting);
            configElement.Add(settings);

            configDoc.Add(configElement);
            configDoc.Save(configFile);
         }
      }

      private void EditionGroupContainer_DemoClicked(object sender, EventArgs e)
      {
         //Mark all demos as not clicked
         _serverDemoList.ForEach(s =>
         {
            // Clears IsClicked on every demo in every group, so only the clicked demo stays
            // flagged.
            s.Demos.ForEach(d =>
            {
               d.IsClicked = false;
            });

         });

         // The event argument is expected to be DemoClickedArg.
         _runnableDemo = (e as Controls.DemoClickedArg).Demo;
         _runnableDemo.IsClicked = true;

         // The edition comes from the sender itself when it is a ServerDemo, or from the Tag of an
         // EditionGroupContainer.
         if (sender is ServerDemo)      
         {
            pillControl.TextContent = (sender as ServerDemo).Edition;
         }
         else if (sender is EditionGroupContainer)
         {
            pillControl.TextContent = ((sender as EditionGroupContainer).Tag as ServerDemo).Edition;
         }
         this.demosGrid.DataContext = this._runnableDemo;
      }

        void _runnableDemoVersion_ProgressUpdated(object sender, ProgressEventArgs e)
        {
            // The sender is used instead of _runnableDemoVersion, so several downloads each update
            // their own toast.
            var versionInfo = sender as DemoVersionInfo;
            if (versionInfo == null)
                return;

            // Update progress in download manager. The mapping is read on the UI thread, which is
            // the one thread that changes it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Progress from a version with no toast, such as one that was cancelled, is
                // ignored.
                if (!_downloadToastMapping.ContainsKey(versionInfo))
                    return;

                int toastId = _downloadToastMapping[versionInfo];
                downloadNotification.UpdateDownloadProgress(toastId, e.Progress);
            }));
        }

        private void ExecuteControl_DownloadDemoClicked(object sender, EventArgs e)
        {
         // The argument is expected to be DemoVersionArg; its Info is the version to download.
         DemoVersionInfo versionInfo = (e as Controls.DemoVersionArg).Info;
         _runnableDemoVersion = versionInfo;
         // Handlers are detached before they are attached, so a version clicked more than once
         // still gets each event delivered once.
         _runnableDemoVersion.DemoLaunchErrored -= _runnableDemoVersion_DemoLaunchErrored;
         // Handlers are removed before they are added, so clicking the same version again does not
         // deliver each event twice.
         _runnableDemoVersion.DemoLaunched -= _runnableDemoVersion_DemoLaunched;
         _runnableDemoVersion.DownloadCompleted -= _runnableDemoVersion_DownloadCompleted;
         _runnableDemoVersion.ProgressUpdated -= _runnableDemoVersion_ProgressUpdated;
         _runnableDemoVersion.DemoLaunchErrored += _runnableDemoVersion_DemoLaunchErrored;
         _runnableDemoVersion.DemoLaunched += _runnableDemoVersion_DemoLaunched;
         _runnableDemoVersion.DownloadCompleted += _runnableDemoVersion_DownloadCompleted;
         _runnableDemoVersion.ProgressUpdated += _runnableDemoVersion_ProgressUpdated;

            // Get demo info for display
            string edition = pillControl.TextContent;
         // The demo name comes from the selected demo, and the edition from the pill set by the
         // last demo click.
         string demoName = _runnableDemo.Name;
            string version = _runnableDemoVersion.Version;

            // Show downloads panel
            downloadNotification.Visibility = Visibility.Visible;

            // Check if already downloading
            if (_currentlyDownloading.Contains(_runnableDemoVersion))
            {
                // A version already downloading only shows the alert toast; no second task is
                // started.
                downloadAlertToast.Show(version, demoName);
                return;
         }

         // The version is tracked and mapped to its toast before the task starts, so the first
         // progress event finds its toast.
         _currentlyDownloading.Add(_runnableDemoVersion);

            // Start a download panel item
            int toastId = downloadNotification.StartDownload(edition, demoName, version);

            // Keep track of the mapping between the demo version and the toast ID
            _downloadToastMapping[_runnableDemoVersion] = toastId;

         // Start actual download; the task uses this click's version, not the field a later
         // click may overwrite.
         Task.Factory.StartNew(() =>
         {
            // The local versionInfo is captured, so a later click that overwrites the field does
            // not change this task's target.
            versionInfo.Download();
            });
        }

        void _runnableDemoVersion_DemoLaunched(object sender, EventArgs e)
        {
            // The sender identifies which download launched, since several may run at once.
            DemoVersionInfo versionInfo = sender as DemoVersionInfo;
            
            // Update to success state when demo is launched
            mainGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (versionInfo != null)
                {
                    // A launched demo leaves both collections, and its toast is marked complete
                    // before the mapping is removed.
                    _currentlyDownloading.Remove(versionInfo);
                    
                    if (_downloadToastMapping.ContainsKey(versionInfo))
                    {
                        int toastId = _downloadToastMapping[versionInfo];
                        downloadNotification.MarkDownloadComplete(toastId);
                        _downloadToastMapping.Remove(versionInfo);
                    }
                }

                // Dismisses any message or install overlay once the demo has launched.
                OKButton_Click(null, null);
            }));
        }

        void _runnableDemoVersion_DownloadCompleted(object sender, EventArgs e)
        {
            DemoVersionInfo versionInfo = sender as DemoVersionInfo;
            // Only DemoVersionInfo senders are handled.
            if (versionInfo == null)
                return;
                
            // Mark as complete when download process is done. This event comes from the download
            // task, so the collections are touched on the UI thread only.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Only the in-flight entry is removed; the toast mapping stays, so the header
                // count still includes it and a later launch or cancel can find the toast.
                _currentlyDownloading.Remove(versionInfo);

                if (!_downloadToastMapping.ContainsKey(versionInfo))
                    return;

                int toastId = _downloadToastMapping[versionInfo];
                try
                {
                    // A failure to mark the toast complete is swallowed, so the handler still
                    // finishes.
                    downloadNotification.MarkDownloadComplete(toastId);
                }
                catch { }
            }));
      }

        void _runnableDemoVersion_DemoLaunchErrored(object sender, EventArgs e)
        {
            // The message is shown first; the event argument must be StringArgs.
            ExecuteControl_Errored(null, e);
            
            // Handle download errors
            DemoVersionInfo versionInfo = sender as DemoVersionInfo;
            
            if (versionInfo != null)
            {
                // This event comes from the download task, so the tracking and the toast are
                // cleaned up through the dispatcher, on the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Remove from tracking first
                    _currentlyDownloading.Remove(versionInfo);

                    // The toast is removed rather than marked complete, and the mapping goes after
                    // it.
                    if (_downloadToastMapping.ContainsKey(versionInfo))
                    {
                        int toastId = _downloadToastMapping[versionInfo];
                        downloadNotification.RemoveToast(toastId);
                        // The mapping is removed after the toast itself is removed.
                        _downloadToastMapping.Remove(versionInfo);
                    }
                }));
            }
         
            // Update download button status based on current downloads
            UpdateDownloadButtonStatus();
      }

        private void ExecuteControl_Errored(object sender, EventArgs e)
        {
            // Queued to the UI thread, since errors can arrive from the download task; the
            // argument must be StringArgs.
            mainGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                msgBodyTxt.Text = (e as Controls.StringArgs).Message;
                msgGrid.Visibility = Visibility.Visible;
            }));
        }

        // Cancel specific download by download ID
        public void CancelDownload(int downloadId)
        {
            // Find the demo version associated with this toast
            if (_downloadToastMapping.ContainsValue(downloadId))
            {
                // Find the key (DemoVersionInfo) by its value (toast ID)
                DemoVersionInfo versionInfo = _downloadToastMapping.FirstOrDefault(x => x.Value == downloadId).Key;
                
                // The toast id is found by a linear scan of the mapping; both entries are removed
                // before DownloadCancelled, so later progress events from that version find no
                // toast and are ignored.
                if (versionInfo != null)
                {
                    // Remove from our mappings
                    _downloadToastMapping.Remove(versionInfo);
                    _currentlyDownloading.Remove(versionInfo);
                    
                    // Cancel the actual download
                    versionInfo.DownloadCancelled();
                }
            }
            
            // Update download button visual state based on remaining downloads
            UpdateDownloadButtonStatus();
        }

        /// <summary>
        /// Updates the download button visual state based on current downloads
        /// </summary>
        public void UpdateDownloadButtonStatus()
        {
            // Off the UI thread the method queues itself to the Dispatcher and returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateDownloadButtonStatus));
                return;
            }

            // Update the window header download button
            int count = _currentlyDownloading.Count;
            // The header shows the toast count plus whether any download is still running; 3
            // toasts with 1 running gives (3, true), and no toasts gives (0, false).
            int toastCount = _downloadToastMapping.Count;
            
            if (toastCount == 0)
            {
                windowHeader.UpdateDownloadButton(0, false);
                return;
            }
            
            windowHeader.UpdateDownloadButton(toastCount, count > 0);
        }


        private void windowHeader_DownloadButtonClick(object sender, RoutedEventArgs e)
        {
            // Toggle the downloads panel visibility
            if (downloadNotification.Visibility == Visibility.Visible)
            {
                downloadNotification.Visibility = Visibility.Collapsed;
            }
            else
            {
                downloadNotification.Visibility = Visibility.Visible;
            }
        }
        #endregion events
    }
}
