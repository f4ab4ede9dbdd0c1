/*
 * Code-behind for a window that offers a support link and a proxy settings panel. Clicking the
 * proxy text loads the stored URL, user and password into three boxes, clears any error marks and
 * shows the panel. Editing a box clears that box's error mark. The update button checks all three
 * boxes and saves only when every one passes. After saving, if App.CheckIfLinkLiveServer(false)
 * returns true, an UpdateCheckerWindow replaces this window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Soldenix.Tools.SelleTra.Operations;

namespace Soldenix.Tools.SelleTra
{
    /// <summary>
    /// Interaction logic for LinksWindow.xaml
    /// </summary>
    public partial class LinksWindow : Window
    {
        public LinksWindow()
        {
            InitializeComponent();
        }

        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
       
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
            // Environment.Exit(0) ends the process at once with exit code 0, right after Shutdown
            // has been requested.
            Environment.Exit(0);
        }
        private void SupportBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The target is read from the application resource SprtTktLink on each click.
            Process.Start(Application.Current.Resources["SprtTktLink"].ToString());
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                try
                {
                    // DragMove throws when the left button is no longer down, and the empty catch
                    // keeps that exception inside this handler.
                    this.DragMove();
                }
                catch
                {
                    // for double clicks
                }
        }

        private void ProxySetngsTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RegistryOps.GetProxySettings(
                out string url, out string user, out string pswd);

            prxyUrlBx.Text = url;
            prxyUsrBx.Text = user;
            prxyPsBx.Text = pswd;

            // Error marks and error styles are reset here so that a failed earlier attempt is not
            // still shown when the panel is reopened.
            errorUrl.Visibility = errorUsr.Visibility = errorPsw.Visibility = Visibility.Hidden;
            prxyUrlBx.Style = prxyUsrBx.Style = prxyPsBx.Style
                = Application.Current.Resources["licenseTxtStyle"] as Style;

            proxyGrid.Visibility = Visibility.Visible;
        }

        private void prxyMsgBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            proxyGrid.Visibility = Visibility.Hidden;
        }

        private void Bx_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ((System.Windows.Controls.TextBox)sender).Style = Application.Current.Resources["licenseTxtStyle"] as Style;

            // The switch goes by the TextBox Name, so these strings must match the control names.
            // Any other box only gets its style reset.
            switch (((System.Windows.Controls.TextBox)sender).Name)
            {
                case "prxyUrlBx":
                    errorUrl.Visibility = Visibility.Hidden;
                    break;
                case "prxyUsrBx":
                    errorUsr.Visibility = Visibility.Hidden;
                    break;
                case "prxyPsBx":
                    errorPsw.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        private void UpdateProxyButton_Click(object sender, RoutedEventArgs e)
        {
            // Each check sets isErr and does not return, so every invalid field is flagged in a
            // single click.
            bool isErr = false;
            if (string.IsNullOrEmpty(prxyUrlBx.Text) || !Uri.TryCreate(prxyUrlBx.Text, UriKind.Absolute, out _))
            {
                prxyUrlBx.Style = Application.Current.Resources["licenseTxtErrorStyle"] as Style;
                errorUrl.Visibility = Visibility.Visible;
                isErr = true;
            }

            // IsNullOrEmpty lets whitespace-only text through as filled, and the same holds for
            // the password check.
            if (string.IsNullOrEmpty(prxyUsrBx.Text))
            {
                prxyUsrBx.Style = Application.Current.Resources["licenseTxtErrorStyle"] as Style;
                errorUsr.Visibility = Visibility.Visible;
                isErr = true;
            }

            if (string.IsNullOrEmpty(prxyPsBx.Text))
            {
                prxyPsBx.Style = Application.Current.Resources["licenseTxtErrorStyle"] as Style;
                errorPsw.Visibility = Visibility.Visible;
                isErr = true;
            }

            if (isErr)
                return;

            RegistryOps.SaveProxySettings(prxyUrlBx.Text, prxyUsrBx.Text, prxyPsBx.Text);
            proxyGrid.Visibility = Visibility.Hidden;

            // When this returns false, the window stays open with the panel hidden.
            if (App.CheckIfLinkLiveServer(false))
            {
                // try again
                var upd = new UpdateCheckerWindow();
                upd.Show();
                Close();
            }
        }
    }
}
