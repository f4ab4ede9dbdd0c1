/*
 * Carries the outcome of loading the catalogue: whether it succeeded, an error message otherwise,
 * and the editions it read.
 */
using System;
using System.Collections.Generic;

namespace Soldenix.Tools.SelleTra.Containers
{
    /// <summary>
    /// The outcome of WebOps.PopulateData.
    /// </summary>
    public class CompletedArgs : EventArgs
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public List<ServerDemo> ServerDemos { get; set; }
    }
}
