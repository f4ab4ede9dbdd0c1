/*
 * A demo as read from the catalogue, with its versions. Only IsClicked tells bound views of its
 * changes; the other properties are meant to be set once, when the catalogue is read.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Soldenix.Tools.SelleTra.Containers
{
    public class Demo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backs IsClicked.
        /// </summary>
        private bool _isClicked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// 0 means unordered: such demos follow the ordered ones, by name.
        /// </summary>
        public int DemoOrder { get; set; }
        public List<DemoVersionInfo> Versions { get; set; }

        public bool IsClicked
        {
            get => _isClicked;
            set
            {
                _isClicked = value;
                // Raised on every set, even when the value is the same, so each click refreshes
                // the bound view.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsClicked)));
            }
        }
    }
}
