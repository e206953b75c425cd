/*
 * Tooltip control that shows text with a hyperlink and opens the link's Url when it is clicked.
 * TooltipText and Url are dependency properties, so they can be bound or styled. The control sets
 * itself as its own DataContext, which lets its XAML bind straight to these properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
    public partial class LinkTooltipControl : UserControl
    {
        public static readonly DependencyProperty TooltipTextProperty = DependencyProperty.Register("TooltipText", typeof(string), typeof(LinkTooltipControl));
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(LinkTooltipControl));

        /// <summary>
        /// Set only through the second constructor; the parameterless constructor leaves it false,
        /// and it cannot change after construction.
        /// </summary>
        public bool UnboundedWidth { get; }

        public string TooltipText
        {
            get { return (string)GetValue(TooltipTextProperty); }
            set { SetValue(TooltipTextProperty, value); }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public LinkTooltipControl()
        {
            this.InitializeComponent();
            // Bindings in the control's XAML resolve against the control itself, not the
            // DataContext inherited from the parent.
            this.DataContext = this;
        }

        public LinkTooltipControl(bool unboundedWidth) : this()
        {
            this.UnboundedWidth = unboundedWidth;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Passes whatever Url holds at click time to the help integration.
            HelpIntegration.OpenHyperlink(this.Url);
        }
    }
}
