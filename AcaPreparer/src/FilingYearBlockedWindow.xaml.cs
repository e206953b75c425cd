/*
 * A modal notice that a filing year is blocked. ShowDialog(int) stores the year in the FilingYear
 * dependency property and puts it in the title. Because the window is its own DataContext, XAML
 * bindings can display the year. OK returns true and Cancel returns false.
 */
using System;
using System.Windows;

namespace AcaPreparer
{
    public partial class FilingYearBlockedWindow : Window
    {
        public static readonly DependencyProperty FilingYearProperty = DependencyProperty.Register("FilingYear", typeof(int), typeof(FilingYearBlockedWindow));
        public int FilingYear
        {
            get { return (int)GetValue(FilingYearProperty); }
            set { SetValue(FilingYearProperty, value); }
        }

        public FilingYearBlockedWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);

            // With no main window, or a main window that is not visible, the dialog has nothing to
            // appear over, so it gets its own taskbar entry and centers on the screen instead.
            if (Application.Current.MainWindow == null || Application.Current.MainWindow.Visibility != Visibility.Visible) 
            {
                ShowInTaskbar = true;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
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
            // Set before showing so bindings already hold the year when the window first renders.
            FilingYear = filingYear;

            Title = string.Format("Filing Year {0} Blocked", filingYear);
            
            return ShowDialog();
        }
    }
}
