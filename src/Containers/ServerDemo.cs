/*
 * One edition as read from the catalogue, with its demos. Only Demos and IsExpanded tell bound
 * views of their changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Soldenix.Tools.SelleTra.Containers
{
    /// <summary>
    /// One edition of the catalogue and its demos.
    /// </summary>
    public class ServerDemo : INotifyPropertyChanged
    {
        private List<Demo> _demos;
        private bool _isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Edition { get; set; }
        public int DisplayOrder { get; set; }

        public List<Demo> Demos
        {
            get => _demos;
            set
            {
                _demos = value;
                // Only a new list is announced; adding to or removing from the current list raises
                // nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Demos)));
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                // Raised on every set, also when the value doesn't change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }
    }
}
