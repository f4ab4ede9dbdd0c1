/*
 * Event arguments that carry the clicked demo, the chosen version, or a message text.
 */
using System;
using Soldenix.Tools.SelleTra.Containers;

namespace Soldenix.Tools.SelleTra.Controls
{
    public class DemoClickedArg : EventArgs
    {
        public Demo Demo { get; set; }
    }

    public class DemoVersionArg : EventArgs
    {
        public DemoVersionInfo Info { get; set; }
    }

    public class StringArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
