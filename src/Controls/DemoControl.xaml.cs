/*
 * Tells the owning view which demo was clicked.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Soldenix.Tools.SelleTra.Containers;

namespace Soldenix.Tools.SelleTra.Controls
{
    /// <summary>
    /// Interaction logic for DemoControl.xaml: one demo of an edition's list.
    /// </summary>
    public partial class DemoControl : UserControl
    {
        public event EventHandler DemoClicked;

        public DemoControl()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Demo is null when the DataContext isn't a Demo. The event's type is EventHandler, so
            // subscribers cast the args to DemoClickedArg.
            DemoClicked?.Invoke(this, new DemoClickedArg { Demo = DataContext as Demo });
        }
    }
}
