/*
 * Shows one group of demos bound to a ServerDemo DataContext, letting the user expand or collapse
 * it from a button or the header text. Each toggle first re-sorts the group's demos. Events from
 * the child demo controls are raised again with this control as sender, so listeners only need to
 * subscribe to the group.
 */
using Soldenix.Tools.SelleTra.Containers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Soldenix.Tools.SelleTra.UIContainers
{
    /// <summary>
    /// Interaction logic for EditionGroupContainer.xaml
    /// </summary>
    public partial class EditionGroupContainer : UserControl
    {
        internal event EventHandler Errored;
        internal event EventHandler DemoInstalled;
        internal event EventHandler DemoUninstalled;
        internal event EventHandler DemoClicked;
        public EditionGroupContainer()
        {
            InitializeComponent();
        }

        private void visibilitybutton_Click(object sender, RoutedEventArgs e)
        {
            /*
             * This is to make sure that the demo items stay in the order in which we wanted to show them, and non-ordered ones in alphabetical order 
             */
            ServerDemo serverDemoCont = (ServerDemo)this.DataContext;
            // Nonzero DemoOrder values come first in ascending order, and zero-order demos follow
            // by Name; orders 2, 0, 1 give 1, 2, then the zero one.
            var demosWithOrder = serverDemoCont.Demos.Where(d => d.DemoOrder != 0).OrderBy(o => o.DemoOrder).ToList();
            var demosWithoutOrder = serverDemoCont.Demos.Where(d => d.DemoOrder == 0).OrderBy(o => o.Name).ToList();
            demosWithOrder.AddRange(demosWithoutOrder);
            // Assigns the combined new list back, since sorting did not change the existing
            // collection.
            serverDemoCont.Demos = demosWithOrder;
            /*change the isexpanded property towards user clicked direction*/
            serverDemoCont.IsExpanded = !serverDemoCont.IsExpanded;
        }

        private void gpHeaderTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing nulls works because the click handler reads neither argument.
            this.visibilitybutton_Click(null, null);
        }

        private void DemoControl_Errored(object sender, EventArgs e)
        {
            Errored?.Invoke(this, e);
        }

        private void DemoControl_DemoInstalled(object sender, EventArgs e)
        {
            // Errored passes the child's arguments through, while the install and uninstall events
            // send EventArgs.Empty.
            DemoInstalled?.Invoke(this, EventArgs.Empty);
        }

        private void DemoControl_DemoUninstalled(object sender, EventArgs e)
        {
            DemoUninstalled?.Invoke(this, EventArgs.Empty);
        }

        private void NewDemoControl_DemoClicked(object sender, EventArgs e)
        {
            DemoClicked.Invoke(this, e);
        }
    }
}
