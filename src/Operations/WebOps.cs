using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Soldenix.Tools.SelleTra.Containers;
using Soldenix.Tools.SelleTra.Variables;

namespace Soldenix.Tools.SelleTra.Operations
{
    public class WebOps
    {
        /// <summary>
        /// Raised with a CompletedArgs once the catalogue has loaded or failed to.
        /// </summary>
        public event EventHandler ProgressCompleted;
        /// <summary>
        /// Raised after a successful load, so the window can flash its taskbar button.
        /// </summary>
        public event EventHandler FlashCompleted;

        /// <summary>
        /// A request that goes through the saved proxy only when its address, user and password
        /// are all set, as in App.CheckIfLinkLiveServer.
        /// </summary>
        internal static WebRequest CreateRequest(string url)
        {
            var request = WebRequest.Create(url);
            if (!string.IsNullOrEmpty(GlobalVariables.ProxyUri) && !string.IsNullOrEmpty(GlobalVariables.DomainUser) && !string.IsNullOrEmpty(GlobalVariables.DomainUserPassword))
            {
                request.Proxy = new WebProxy(GlobalVariables.ProxyUri, true)
                {
                    Credentials = new NetworkCredential(GlobalVariables.DomainUser, GlobalVariables.DomainUserPassword)
                };
            }
            return request;
        }

        public void PopulateData()
        {
            var args = new CompletedArgs();
            try
            {
                using (var response = CreateRequest(GlobalVariables.DemosJsonLink).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    args.ServerDemos = JsonConvert.DeserializeObject<List<ServerDemo>>(reader.ReadToEnd());
                }

                if (args.ServerDemos == null || args.ServerDemos.Count == 0)
                    args.ErrorMessage = "The demo catalogue lists no edition.";
                else
                    args.Success = true;
            }
            catch (Exception ex)
            {
                args.ErrorMessage = "The demo catalogue could not be loaded: " + ex.Message;
            }

            ProgressCompleted?.Invoke(this, args);
            if (args.Success)
                FlashCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
