/*
 * Prepares the WPF application process before any window opens. The constructor registers an
 * assembly resolver that writes embedded library bytes to disk when needed, creates a default
 * settings config file if none exists, and raises the connection limit. At startup, a named mutex
 * shows whether another holder exists; if so, an error window is shown, otherwise a HEAD request
 * to the demos JSON link picks the first window. That link check tries a direct request first and,
 * on failure, tries once more with proxy details read through RegistryOps, clearing stored proxy
 * details when the direct request succeeds.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;

namespace Soldenix.Tools.SelleTra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex is held for the life of the process; it stays null
        /// until Application_Startup runs.
        /// </summary>
        private static System.Threading.Mutex _mutex = null;
        private const string MutexName = "{E0DDD905-EE1F-4314-8B8F-94D347B2C05E}";

        public App()
        {
            // Registered before CreateConfig and startup so that later loads of the two embedded
            // libraries can fall back to the resources when the DLL files are absent.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            CreateConfig();
            ServicePointManager.DefaultConnectionLimit = 1000;
        }

        /// <summary>
        /// Matches the requested name by lowercase prefix and writes the resource to the current
        /// working directory only when no file of that name exists, then loads it from there. Any
        /// other assembly, or an existing file, returns null, so the runtime's normal load failure
        /// applies.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.ToLower().StartsWith("newtonsoft") && !File.Exists("Newtonsoft.Json.dll"))
            {
                File.WriteAllBytes("Newtonsoft.Json.dll", Soldenix.Tools.SelleTra.Properties.Resources.Newtonsoft_Json);
                return Assembly.LoadFrom("Newtonsoft.Json.dll");
            }
            else if (args.Name.ToLower().StartsWith("microsoft.expression.drawing") && !File.Exists("Microsoft.Expression.Drawing.dll"))
            {
                File.WriteAllBytes("Microsoft.Expression.Drawing.dll", Soldenix.Tools.SelleTra.Properties.Resources.Microsoft_Expression_Drawing);
                return Assembly.LoadFrom("Microsoft.Expression.Drawing.dll");
            }
            return null;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;

            // The mutex is requested as initially owned; createdNew comes back false when a mutex
            // with this name already exists on the machine.
            _mutex = new System.Threading.Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                ErrorWindow error = new ErrorWindow(Application.Current.Resources["MutexErrorText"].ToString());
                error.Show();
            }
            else
            {
                // An unreachable link opens LinksWindow; a reachable one first ensures the updater
                // executable exists and then opens the update checker.
                if (!CheckIfLinkLiveServer(false))
                {
                    Application.Current.StartupUri = new Uri("LinksWindow.xaml", UriKind.Relative);
                }
                else
                {
                    CheckUpdater();
                    Application.Current.StartupUri = new Uri("UpdateCheckerWindow.xaml", UriKind.Relative);
                }
            }

        }
        /// <summary>
        /// The path is the assembly location plus ".config", which is the file the .NET
        /// configuration system reads for the program. It is written only when missing, so an
        /// existing file is never overwritten.
        /// </summary>
        private void CreateConfig()
        {
            string path = Assembly.GetExecutingAssembly().Location + ".config";

            if (!File.Exists(path))
            {
                XDocument doc = new XDocument();
                XElement app = new XElement("configuration");
                XElement configSections = new XElement("configSections");
                XElement sectionGroup = new XElement("sectionGroup",
                                    new XAttribute("name", "applicationSettings"),
                                    new XAttribute("type", "System.Configuration.ApplicationSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
                XElement section = new XElement("section",
                                        new XAttribute("name", "Soldenix.Tools.SelleTra.Properties.Settings"),
                                        new XAttribute("type", "System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"),
                                        new XAttribute("requirePermission", "false"));
                sectionGroup.Add(section);
                configSections.Add(sectionGroup);
                app.Add(configSections);

                XElement appSetts = new XElement("applicationSettings");
                XElement demoSetts = new XElement("Soldenix.Tools.SelleTra.Properties.Settings");
                // Emits one setting element per Settings property, with its default value
                // serialized as a string.
                foreach (SettingsProperty prop in Soldenix.Tools.SelleTra.Properties.Settings.Default.Properties)
                {
                    XElement settingElement = new XElement("setting",
                                            new XAttribute("name", prop.Name),
                                            new XAttribute("serializeAs", "String"));
                    XElement value = new XElement("value");
                    value.Value = prop.DefaultValue.ToString();
                    settingElement.Add(value);
                    demoSetts.Add(settingElement);
                }
                appSetts.Add(demoSetts);
                app.Add(appSetts);
                doc.Add(app);
                doc.Save(path);
            }
        }

        /// <summary>
        /// Writes the embedded updater executable next to the assembly unless a file is already
        /// there; any exception, such as missing write access, is swallowed so startup continues.
        /// </summary>
        private void CheckUpdater()
        {
            string path = Assembly.GetExecutingAssembly().Location;

            try
            {
                string dest = Path.Combine(Path.GetDirectoryName(path), "SoldenixToolsUpdater.exe");

                if (!File.Exists(dest))
                {
                    File.WriteAllBytes(dest, Soldenix.Tools.SelleTra.Properties.Resources.SoldenixToolsUpdater);
                }
            }
            catch
            {

            }
        }

        internal static bool CheckIfLinkLiveServer(bool proxy = false)
        {
            // The URL defaults to the DemosJsonLink application resource; a non-empty absolute URI
            // from settings replaces it, and the chosen URL is stored in GlobalVariables for other
            // code.
            string url = Application.Current.Resources["DemosJsonLink"].ToString();
            string demosJsonLink = Soldenix.Tools.SelleTra.Properties.Settings.Default.DemosJsonLink;
            if (!string.IsNullOrEmpty(demosJsonLink) && Uri.TryCreate(demosJsonLink, UriKind.Absolute, out _))
            {
                url = demosJsonLink;
            }
            Variables.GlobalVariables.DemosJsonLink = url;
            // Sets the process-wide callback, so a certificate is accepted only when no SSL policy
            // errors are reported.
            ServicePointManager.ServerCertificateValidationCallback = (a, b, c, errors) =>
            {
                return errors == SslPolicyErrors.None;
            };

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var req = (HttpWebRequest)WebRequest.Create(url);
            // HEAD fetches headers only; the timeout of 30000 ms is 30 seconds.
            req.Method = "HEAD";
            req.Timeout = 30000;

            if (proxy)
            {
                Operations.RegistryOps.GetProxySettings(out Variables.GlobalVariables.ProxyUri, out Variables.GlobalVariables.DomainUser, out Variables.GlobalVariables.DomainUserPassword);
                // A proxy is attached only when the URI, user and password are all non-empty;
                // otherwise the request keeps its default proxy.
                if (!string.IsNullOrEmpty(Variables.GlobalVariables.ProxyUri) && !string.IsNullOrEmpty(Variables.GlobalVariables.DomainUser) && !string.IsNullOrEmpty(Variables.GlobalVariables.DomainUserPassword))
                {
                    var webProxy = new WebProxy(Variables.GlobalVariables.ProxyUri, true)
                    {
                        Credentials = new NetworkCredential(Variables.GlobalVariables.DomainUser, Variables.GlobalVariables.DomainUserPassword)
                    };

                    req.Proxy = webProxy;
                }
            }

            try
            {
                using (var httpResponse = req.GetResponse() as HttpWebResponse)
                {
                    // A Content-Length of exactly 0 is treated as failure by throwing into the
                    // same catch as network errors; an unknown length of -1 passes.
                    if (httpResponse.ContentLength == 0)
                        throw new Exception();
                }

                // A successful direct request clears the saved proxy details in both the registry
                // and memory.
                if (!proxy)
                {
                    Operations.RegistryOps.SaveProxySettings("", "", "");
                    Variables.GlobalVariables.DomainUserPassword = Variables.GlobalVariables.DomainUser = Variables.GlobalVariables.ProxyUri = "";
                }

                return true;
            }
            catch (Exception)
            {
                if (!proxy)
                {
                    // After a failed direct attempt, the method recurses once with proxy set; a
                    // failure in that call returns false, so there is no further recursion.
                    return CheckIfLinkLiveServer(true);
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
