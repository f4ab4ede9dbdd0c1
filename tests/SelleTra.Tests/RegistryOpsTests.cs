/*
 * Checks that saved proxy settings read back unchanged. The test works on the real current-user
 * key and puts the earlier values back afterwards.
 */
using Soldenix.Tools.SelleTra.Operations;
using Xunit;

namespace Soldenix.Tools.SelleTra.Tests
{
    public class RegistryOpsTests
    {
        [Fact]
        public void ProxySettingsReadBackAsSaved()
        {
            // Reads the values that were there before, so they can be restored; if the key is
            // missing, they read as "".
            RegistryOps.GetProxySettings(out string url, out string user, out string pswd);
            try
            {
                RegistryOps.SaveProxySettings("http://proxy.example:8080", "domain\\user", "secret");

                RegistryOps.GetProxySettings(out string savedUrl, out string savedUser, out string savedPswd);

                Assert.Equal("http://proxy.example:8080", savedUrl);
                Assert.Equal("domain\\user", savedUser);
                Assert.Equal("secret", savedPswd);
            }
            finally
            {
                // Runs also when an assertion fails. If the key didn't exist before, it stays,
                // holding empty values.
                RegistryOps.SaveProxySettings(url, user, pswd);
            }
        }
    }
}
