/*
 * User control holding one bindable string, TextContent, registered as a dependency property with
 * an empty-string default so it can be set, styled or data-bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace Soldenix.Tools.SelleTra.UIContainers
{
    /// <summary>
    /// Interaction logic for PillControl.xaml
    /// </summary>
    public partial class PillControl : UserControl
    {
        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register(nameof(TextContent), typeof(string), typeof(PillControl), new PropertyMetadata(""));

        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public PillControl()
        {
            InitializeComponent();
        }
    }
}
