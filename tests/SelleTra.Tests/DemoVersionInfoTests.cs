/*
 * Runs DemoVersionInfo.Download against the local demos server. The tests cover a full download,
 * install and launch; a second launch with no download; a package that isn't on the server; and a
 * cancel during the transfer. Each test counts the version's events in fields. Dispose clears the
 * catalogue link that Load sets and deletes the recorded install folder, so every test starts
 * uninstalled.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Soldenix.Tools.SelleTra.Containers;
using Soldenix.Tools.SelleTra.Controls;
using Soldenix.Tools.SelleTra.Variables;
using Xunit;

namespace Soldenix.Tools.SelleTra.Tests
{
    [Collection("server")]
    public class DemoVersionInfoTests : IDisposable
    {
        private readonly DemosServerFixture _server;
        /// <summary>
        /// Set before Download runs, so Dispose cleans up even when an assertion fails.
        /// </summary>
        private string _installFolder;
        private double _progress;
        private int _downloadCompleted, _launched;
        private string _error;

        public DemoVersionInfoTests(DemosServerFixture server)
        {
            _server = server;
        }

        public void Dispose()
        {
            GlobalVariables.DemosJsonLink = null;
            if (_installFolder != null && Directory.Exists(_installFolder))
                Directory.Delete(_installFolder, true);
        }

        /// <summary>
        /// A version as the catalogue serves it, with its events counted.
        /// </summary>
        private DemoVersionInfo CatalogueVersion(string version)
        {
            // Single throws unless exactly one version in the whole catalogue has this number.
            var info = WebOpsTests.Load(_server.Address + "/demos.json", out _).ServerDemos
                .SelectMany(s => s.Demos).SelectMany(d => d.Versions).Single(v => v.Version == version);
            _installFolder = info.InstallFolder;
            Watch(info);
            return info;
        }

        private void Watch(DemoVersionInfo info)
        {
            info.ProgressUpdated += (s, e) => _progress = e.Progress;
            info.DownloadCompleted += (s, e) => _downloadCompleted++;
            info.DemoLaunched += (s, e) => _launched++;
            info.DemoLaunchErrored += (s, e) => _error = ((StringArgs)e).Message;
        }

        /// <summary>
        /// The sample demo writes launched.txt when it runs.
        /// </summary>
        private static void AssertDemoRan(string folder)
        {
            string trace = Path.Combine(folder, "launched.txt");
            // Process.Start returns before the demo has written its file, so this waits up to 300
            // × 100 ms = 30 s.
            for (int i = 0; i < 300 && !File.Exists(trace); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(trace), "the demo did not run");
            // Deleted so that the next check sees only a file written by a later launch.
            File.Delete(trace);
        }

        [Fact]
        public void VersionDownloadsInstallsAndLaunches()
        {
            var info = CatalogueVersion("1.0");
            Assert.False(info.CheckIfInstalled());

            info.Download();

            Assert.Null(_error);
            // Progress is done * 100.0 / total, so it reaches exactly 100 only when the server
            // sends a Content-Length and every byte of it arrives.
            Assert.Equal(100, _progress);
            Assert.Equal(1, _downloadCompleted);
            Assert.Equal(1, _launched);
            Assert.True(info.CheckIfInstalled());
            Assert.True(info.IsInstallStatusChanged);
            // Download deletes the zip once it has been extracted.
            Assert.False(File.Exists(info.InstallFolder + ".zip"));
            AssertDemoRan(info.InstallFolder);

            // Once installed, a download only launches the demo again.
            info.Download();

            // The version is already installed, so CheckIfInstalled skips the transfer and
            // DownloadCompleted stays at 1.
            Assert.Equal(1, _downloadCompleted);
            Assert.Equal(2, _launched);
            AssertDemoRan(info.InstallFolder);
        }

        [Fact]
        public void PackageMissingFromServerRaisesDemoLaunchErrored()
        {
            // Not in the catalogue, and no proxy is set, so the request goes straight to the
            // server, which answers with an error.
            var info = new DemoVersionInfo { Version = "9.9", DownloadUrl = _server.Address + "/packages/Missing-9.9.zip", LaunchFile = "Missing.exe" };
            _installFolder = info.InstallFolder;
            Watch(info);

            info.Download();

            // The error message names the version.
            Assert.Contains("9.9", _error);
            Assert.Equal(0, _launched);
            Assert.False(info.CheckIfInstalled());
        }

        [Fact]
        public void CancelledDownloadRaisesNothingAndLeavesNoFile()
        {
            var info = CatalogueVersion("1.1");
            // Cancels on the first progress event. After writing that chunk, the loop throws, the
            // using blocks close the file, and the catch deletes the zip and returns without
            // raising any event.
            info.ProgressUpdated += (s, e) => info.DownloadCancelled();

            info.Download();

            Assert.Null(_error);
            Assert.Equal(0, _downloadCompleted);
            Assert.Equal(0, _launched);
            Assert.False(File.Exists(info.InstallFolder + ".zip"));
            Assert.False(info.CheckIfInstalled());
        }
    }
}
