using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Soldenix.Tools.SelleTra
{
    /// <summary>
    /// Interaction logic for UpdateCheckerWindow.xaml
    /// </summary>
    public partial class UpdateCheckerWindow : Window
    {
        public UpdateCheckerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the updater beside the exe and waits for it off the UI thread. MainWindow opens
        /// afterwards, also when the updater can't be started.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string updater = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SoldenixToolsUpdater.exe");
                    Process.Start(updater).WaitForExit();
                }
                catch { }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    new MainWindow().Show();
                    Close();
                }));
            });
        }
    }
}
