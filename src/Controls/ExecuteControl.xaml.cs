/*
 * Tells the owning view which version's button was clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Soldenix.Tools.SelleTra.Containers;

namespace Soldenix.Tools.SelleTra.Controls
{
    /// <summary>
    /// Interaction logic for ExecuteControl.xaml: the versions of the selected demo.
    /// </summary>
    public partial class ExecuteControl : UserControl
    {
        public event EventHandler DownloadDemoClicked;

        public ExecuteControl()
        {
            InitializeComponent();
        }

        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            // Each version button is bound to its DemoVersionInfo, which is passed on. Subscribers
            // cast the args to DemoVersionArg.
            DownloadDemoClicked?.Invoke(this, new DemoVersionArg { Info = (sender as Button).DataContext as DemoVersionInfo });
        }
    }
}
