using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Soldenix.Tools.SelleTra.UIContainers
{
    /// <summary>
    /// Interaction logic for DownloadAlertToast.xaml
    /// </summary>
    public partial class DownloadAlertToast : UserControl
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public DownloadAlertToast()
        {
            InitializeComponent();
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                Visibility = Visibility.Collapsed;
            };
        }

        /// <summary>
        /// Tells the user for a few seconds that this version is already downloading.
        /// </summary>
        public void Show(string version, string demoName)
        {
            alertTxt.Text = $"{version} : {demoName} is already downloading.";
            Visibility = Visibility.Visible;
            _timer.Stop();
            _timer.Start();
        }
    }
}
