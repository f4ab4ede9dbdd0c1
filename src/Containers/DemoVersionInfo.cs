using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using Soldenix.Tools.SelleTra.Controls;
using Soldenix.Tools.SelleTra.Operations;

namespace Soldenix.Tools.SelleTra.Containers
{
    /// <summary>
    /// One version of a demo: a zip package on the server, installed into a folder of its own.
    /// </summary>
    public class DemoVersionInfo : INotifyPropertyChanged
    {
        private bool _isInstalled;
        private volatile bool _cancelled;
        private WebRequest _request;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ProgressEventArgs> ProgressUpdated;
        public event EventHandler DownloadCompleted;
        public event EventHandler DemoLaunched;
        /// <summary>
        /// Raised with a StringArgs that names the version and the reason.
        /// </summary>
        public event EventHandler DemoLaunchErrored;

        public string Version { get; set; }
        /// <summary>
        /// The package's URL.
        /// </summary>
        public string DownloadUrl { get; set; }
        /// <summary>
        /// The file name of the demo's exe inside the package.
        /// </summary>
        public string LaunchFile { get; set; }

        public bool IsInstalled
        {
            get => _isInstalled;
            private set
            {
                _isInstalled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInstalled)));
            }
        }

        /// <summary>
        /// True once this session installed the version.
        /// </summary>
        public bool IsInstallStatusChanged { get; private set; }

        /// <summary>
        /// One folder per package, under the user's local application data.
        /// </summary>
        internal string InstallFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SOLDENIX", "VelteNor", "Demos", Path.GetFileNameWithoutExtension(new Uri(DownloadUrl).LocalPath));

        public bool CheckIfInstalled()
        {
            IsInstalled = File.Exists(Path.Combine(InstallFolder, LaunchFile));
            return IsInstalled;
        }

        /// <summary>
        /// Downloads and installs the version when it isn't installed, then launches it.
        /// </summary>
        public void Download()
        {
            _cancelled = false;
            string zipPath = null;
            try
            {
                if (!CheckIfInstalled())
                {
                    zipPath = InstallFolder + ".zip";
                    Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
                    _request = WebOps.CreateRequest(DownloadUrl);
                    using (var response = _request.GetResponse())
                    using (var input = response.GetResponseStream())
                    using (var output = File.Create(zipPath))
                    {
                        var buffer = new byte[81920];
                        long total = response.ContentLength, done = 0;
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            if (total > 0)
                                ProgressUpdated?.Invoke(this, new ProgressEventArgs { Progress = done * 100.0 / total });
                            if (_cancelled)
                                throw new OperationCanceledException();
                        }
                    }
                    DownloadCompleted?.Invoke(this, EventArgs.Empty);

                    ZipFile.ExtractToDirectory(zipPath, InstallFolder);
                    File.Delete(zipPath);
                    IsInstalled = IsInstallStatusChanged = true;
                }

                Process.Start(new ProcessStartInfo(Path.Combine(InstallFolder, LaunchFile))
                {
                    WorkingDirectory = InstallFolder,
                    UseShellExecute = false
                });
                DemoLaunched?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                if (_cancelled)
                {
                    if (zipPath != null)
                        File.Delete(zipPath);
                    return;
                }
                DemoLaunchErrored?.Invoke(this, new StringArgs { Message = $"Demo version {Version} could not be launched: {ex.Message}" });
            }
        }

        /// <summary>
        /// Stops the transfer and deletes the partial file; no event is raised.
        /// </summary>
        public void DownloadCancelled()
        {
            _cancelled = true;
            _request?.Abort();
        }
    }
}
