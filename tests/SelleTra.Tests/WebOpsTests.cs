/*
 * Loads the catalogue through WebOps.PopulateData. The tests cover a good catalogue, a load that
 * fails, an empty catalogue, and the proxy rule. Load sets GlobalVariables.DemosJsonLink, and
 * DemoVersionInfoTests also uses Load. Dispose resets all four shared values, so a proxy set by
 * one test can't route the next one.
 */
using System;
using System.IO;
using System.Linq;
using Soldenix.Tools.SelleTra.Containers;
using Soldenix.Tools.SelleTra.Operations;
using Soldenix.Tools.SelleTra.Variables;
using Xunit;

namespace Soldenix.Tools.SelleTra.Tests
{
    [Collection("server")]
    public class WebOpsTests : IDisposable
    {
        private readonly DemosServerFixture _server;

        public WebOpsTests(DemosServerFixture server)
        {
            _server = server;
        }

        public void Dispose()
        {
            GlobalVariables.DemosJsonLink = GlobalVariables.ProxyUri = GlobalVariables.DomainUser = GlobalVariables.DomainUserPassword = null;
        }

        /// <summary>
        /// Loads the catalogue as MainWindow does: PopulateData on the address App's check kept.
        /// </summary>
        internal static CompletedArgs Load(string url, out bool flashed)
        {
            // PopulateData reads the address from here and not from a parameter.
            GlobalVariables.DemosJsonLink = url;
            CompletedArgs result = null;
            bool flash = false;
            var webOps = new WebOps();
            // Both events are raised inside PopulateData before it returns, so result and flash
            // are set once the call returns.
            webOps.ProgressCompleted += (s, e) => result = (CompletedArgs)e;
            webOps.FlashCompleted += (s, e) => flash = true;
            webOps.PopulateData();
            flashed = flash;
            return result;
        }

        [Fact]
        public void CatalogueLoadsEditionsDemosAndVersions()
        {
            var result = Load(_server.Address + "/demos.json", out bool flashed);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.True(flashed);
            // PopulateData doesn't sort, so the editions keep the server's order, not
            // DisplayOrder.
            Assert.Equal(new[] { "Enterprise", "Standard" }, result.ServerDemos.Select(s => s.Edition));
            Assert.Equal(new[] { 2, 1 }, result.ServerDemos.Select(s => s.DisplayOrder));
            // Index 1 is the Standard edition, which holds the sample demo.
            var sample = result.ServerDemos[1].Demos.Single();
            Assert.Equal("VelteNor Sample Demo", sample.Name);
            Assert.Equal("A small demo that records each launch.", sample.Description);
            Assert.Equal(1, sample.DemoOrder);
            Assert.Equal(new[] { "1.0", "1.1" }, sample.Versions.Select(v => v.Version));
            Assert.Equal(_server.Address + "/packages/SampleDemo-1.1.zip", sample.Versions[1].DownloadUrl);
            Assert.Equal("SampleDemo.exe", sample.Versions[1].LaunchFile);
        }

        [Theory]
        [InlineData(null)]  // nothing answers at the address
        [InlineData("[]")]  // a catalogue with no edition
        public void CatalogueThatCannotBeShownFails(string catalogue)
        {
            string file = null;
            // Nothing listens on port 1, so the request throws and the load fails through the
            // catch.
            string url = "http://127.0.0.1:1/demos.json";
            if (catalogue != null)
            {
                file = Path.GetTempFileName();
                File.WriteAllText(file, catalogue);
                // WebRequest also reads file: URIs, so "[]" gives an empty list, which fails with
                // "lists no edition".
                url = new Uri(file).AbsoluteUri;
            }

            try
            {
                var result = Load(url, out bool flashed);

                Assert.False(result.Success);
                Assert.False(flashed);
                Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
            }
            finally
            {
                if (file != null)
                    File.Delete(file);
            }
        }

        /// <summary>
        /// The stub server answers proxy requests too; a host that doesn't resolve is reached
        /// only through it, and only when address, user and password are all set.
        /// </summary>
        [Theory]
        [InlineData("secret", true)]
        [InlineData("", false)]
        public void CatalogueLoadsThroughTheSavedProxyOnlyWhenComplete(string password, bool loads)
        {
            GlobalVariables.ProxyUri = _server.Address;
            GlobalVariables.DomainUser = "user";
            // With an empty password, CreateRequest uses no proxy. A .invalid host never resolves,
            // so the load then fails.
            GlobalVariables.DomainUserPassword = password;

            // Through the proxy, the server answers this request for the unresolvable host with
            // its catalogue.
            var result = Load("http://demos.invalid/demos.json", out _);

            Assert.Equal(loads, result.Success);
        }
    }
}
