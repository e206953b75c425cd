/*
 * A user control that shows a row of steps and reports clicks on them: CurrentStepIndex and
 * NumberOfSteps are dependency properties, and a mouse-down on a step grid raises StepClicked with
 * that grid's position among its sibling grids.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for StepIndicator.xaml
    /// </summary>
    public partial class StepIndicator : UserControl
    {
        public static readonly DependencyProperty CurrentStepIndexProperty =
            DependencyProperty.Register(nameof(CurrentStepIndex), typeof(int), typeof(StepIndicator));

        public static readonly DependencyProperty NumberOfStepsProperty =
            DependencyProperty.Register(nameof(NumberOfSteps), typeof(int), typeof(StepIndicator));

        public delegate void StepClickedHandler(int stepIndex);

        public event StepClickedHandler StepClicked;

        public int CurrentStepIndex { get => (int)GetValue(CurrentStepIndexProperty); set => SetValue(CurrentStepIndexProperty, value); }
        public int NumberOfSteps { get => (int)GetValue(NumberOfStepsProperty);  set { SetValue(NumberOfStepsProperty, value); } }


        public StepIndicator()
        {
            InitializeComponent();

            // Bindings without an explicit source now resolve against the control itself,
            // replacing any DataContext inherited from the parent.
            DataContext = this;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber, the index lookup is skipped entirely.
            if (StepClicked != null)
            {
                Grid g = (Grid)sender;
                // Only Grid children of the parent StackPanel are counted, so other elements
                // between steps don't shift the index; children Grid, Border, Grid give the second
                // grid index 1.
                int idx = ((StackPanel)g.Parent).Children
                    .OfType<Grid>().ToList().IndexOf(g);
                StepClicked.Invoke(idx);
            }
        }
    }
}
