/*
 * Registers four bubbling routed events and raises each from its button's Click handler with this
 * NavBar as the source. An ancestor can handle them through AddHandler with the static event
 * fields, or through the event wrappers on the NavBar itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
    /// <summary>
    /// First / previous / next / last buttons over a set of entities (e.g. the company step's
    /// state pages); each raises its routed event, which the screen handles.
    /// </summary>
    public partial class NavBar : UserControl
    {
        /// <summary>
        /// WPF allows each event name to be registered only once for an owner type, so these four
        /// names must stay distinct.
        /// </summary>
        public static readonly RoutedEvent NavigateToFirstEntityEvent = register("NavigateToFirstEntity");
        public static readonly RoutedEvent NavigateToPreviousEntityEvent = register("NavigateToPreviousEntity");
        public static readonly RoutedEvent NavigateToNextEntityEvent = register("NavigateToNextEntity");
        public static readonly RoutedEvent NavigateToLastEntityEvent = register("NavigateToLastEntity");

        /// <summary>
        /// Handlers added through these wrappers are attached to this NavBar instance, which is the
        /// element where the events start.
        /// </summary>
        public event RoutedEventHandler NavigateToFirstEntity { add { AddHandler(NavigateToFirstEntityEvent, value); } remove { RemoveHandler(NavigateToFirstEntityEvent, value); } }
        public event RoutedEventHandler NavigateToPreviousEntity { add { AddHandler(NavigateToPreviousEntityEvent, value); } remove { RemoveHandler(NavigateToPreviousEntityEvent, value); } }
        public event RoutedEventHandler NavigateToNextEntity { add { AddHandler(NavigateToNextEntityEvent, value); } remove { RemoveHandler(NavigateToNextEntityEvent, value); } }
        public event RoutedEventHandler NavigateToLastEntity { add { AddHandler(NavigateToLastEntityEvent, value); } remove { RemoveHandler(NavigateToLastEntityEvent, value); } }

        public NavBar()
        {
            InitializeComponent();
        }

        private static RoutedEvent register(string name)
        {
            // With Bubble routing, each event travels from the NavBar up through its ancestors
            // until a handler marks it Handled.
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NavBar));
        }

        private void FirstButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing this as the source lets a handler tell which NavBar raised the event when a
            // screen has more than one.
            RaiseEvent(new RoutedEventArgs(NavigateToFirstEntityEvent, this));
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(NavigateToPreviousEntityEvent, this));
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(NavigateToNextEntityEvent, this));
        }

        private void LastButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(NavigateToLastEntityEvent, this));
        }
    }
}
