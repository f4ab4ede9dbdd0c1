using System;

namespace Soldenix.Tools.SelleTra.Containers
{
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Percent of the package downloaded, 0 to 100.
        /// </summary>
        public double Progress { get; set; }
    }
}
