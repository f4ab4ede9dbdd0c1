/*
 * Starts the demos server script on a port the test run learns at startup. One instance is shared
 * by every test class in the "server" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Soldenix.Tools.SelleTra.Tests
{
    /// <summary>
    /// Starts stubs/demos_server.py on a free port for the tests of the "server" collection.
    /// </summary>
    public sealed class DemosServerFixture : IDisposable
    {
        private readonly Process _server;

        public string Address { get; }

        public DemosServerFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until it finds the stubs folder.
            while (!File.Exists(Path.Combine(root, "stubs", "demos_server.py")))
                root = Path.GetDirectoryName(root);

            _server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "demos_server.py")}\" --port 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The first line the script prints is read as the port it listens on.
            Address = "http://127.0.0.1:" + _server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }

    /// <summary>
    /// Classes that are marked [Collection("server")] get this fixture in their constructor.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<DemosServerFixture>
    {
    }
}
