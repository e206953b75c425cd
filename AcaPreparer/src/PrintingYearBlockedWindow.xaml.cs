/*
 * A modal notice that the forms for a filing year are pending approval. ShowDialog(int) stores the
 * year in a bound FilingYear property and builds the window title from it. An optional owner
 * passed to the constructor affects where the window is placed. OK returns true and Cancel returns
 * false.
 */
using System.Windows;

namespace AcaPreparer
{
    public partial class PrintingYearBlockedWindow : Window
    {
        public static readonly DependencyProperty FilingYearProperty = DependencyProperty.Register("FilingYear", typeof(int), typeof(PrintingYearBlockedWindow));
        public int FilingYear
        {
            get { return (int)GetValue(FilingYearProperty); }
            set { SetValue(FilingYearProperty, value); }
        }

        public PrintingYearBlockedWindow(Window owner = null)
        {
            InitializeComponent();

            // A null owner leaves Owner unset rather than clearing it.
            if (owner != null)
                this.Owner = owner;

            SetWindowIcon.Run(this);

            // The taskbar entry and screen centering apply only when neither the main window nor
            // the given owner is visible. A visible owner alone is enough to skip them.
            if (Application.Current.MainWindow == null || Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                if (owner == null || owner.Visibility != Visibility.Visible)
                {
                    ShowInTaskbar = true;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            DataContext = this;
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }

        internal bool? ShowDialog(int filingYear)
        {
            FilingYear = filingYear;

            // A year of 2021, for example, gives the title "2021 Forms Pending Approval".
            Title = string.Format("{0} Forms Pending Approval", filingYear);

            return ShowDialog();
        }
    }
}
