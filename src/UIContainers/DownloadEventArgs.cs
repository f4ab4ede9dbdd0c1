/*
 * Event data that names a download by its numeric id, with a flag, false unless given, that marks
 * the event as a cancellation.
 */
using System;

namespace Soldenix.Tools.SelleTra.UIContainers
{
    public class DownloadEventArgs : EventArgs
    {
        public int DownloadId { get; }
        public bool IsCancellation { get; }

        public DownloadEventArgs(int downloadId, bool isCancellation = false)
        {
            DownloadId = downloadId;
            IsCancellation = isCancellation;
        }
    }
}
