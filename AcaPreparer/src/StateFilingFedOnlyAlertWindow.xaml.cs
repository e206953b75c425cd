/*
 * Shows a modal Yes/No/Cancel dialog whose texts live in dependency properties, and the window is
 * its own DataContext so the XAML can bind to them. A caller constructs it with an optional owner,
 * then calls the three-string ShowDialog overload. That overload trims the texts, runs the modal
 * loop and returns the MessageBoxResult that a button handler stored in CustomDialogResult before
 * closing.
 */
using System;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for StateFilingFedOnlyAlertWindow.xaml
    /// </summary>
    public partial class StateFilingFedOnlyAlertWindow : Window
    {
        /// <summary>
        /// Default text, used only if nothing assigns the property; the three-string ShowDialog
        /// always overwrites it.
        /// </summary>
        public static readonly DependencyProperty CompleteEfilingServiceOptionTextProperty =
            DependencyProperty.Register(nameof(CompleteEfilingServiceOptionText),
                                        typeof(string),
                                        typeof(StateFilingFedOnlyAlertWindow), 
                                        new PropertyMetadata("COMPLETE eFiling Service"));

        public static readonly DependencyProperty EmployeeFormNameProperty =
            DependencyProperty.Register(nameof(EmployeeFormName),
                                        typeof(string),
                                        typeof(StateFilingFedOnlyAlertWindow));

        public static readonly DependencyProperty CompanyFormNameProperty =
            DependencyProperty.Register(nameof(CompanyFormName),
                                        typeof(string),
                                        typeof(StateFilingFedOnlyAlertWindow));

        /// <summary>
        /// DialogResult is a bool?, and the Cancel handler leaves it null, so the three-way answer
        /// is kept in this property instead.
        /// </summary>
        public static readonly DependencyProperty CustomDialogResultProperty =
            DependencyProperty.Register(nameof(CustomDialogResult),
                                        typeof(MessageBoxResult),
                                        typeof(StateFilingFedOnlyAlertWindow));
        public string CompleteEfilingServiceOptionText
        {
            get { return (string)GetValue(CompleteEfilingServiceOptionTextProperty); }
            set { SetValue(CompleteEfilingServiceOptionTextProperty, value); }
        }
        public string EmployeeFormName
        {
            get { return (string)GetValue(EmployeeFormNameProperty); }
            set { SetValue(EmployeeFormNameProperty, value); }
        }
        public string CompanyFormName
        {
            get { return (string)GetValue(CompanyFormNameProperty); }
            set { SetValue(CompanyFormNameProperty, value); }
        }
        public MessageBoxResult CustomDialogResult
        {
            get { return (MessageBoxResult)GetValue(CustomDialogResultProperty); }
            set { SetValue(CustomDialogResultProperty, value); }
        }

        public StateFilingFedOnlyAlertWindow(Window owner = null)
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
            this.Owner = owner;
            // Binding the window to itself lets the XAML read the four properties above directly.
            DataContext = this;
        }
        public MessageBoxResult ShowDialog(string completeEfilingServiceOptionText,
                                            string employeeFormName,
                                            string companyFormName)
        {
            // Trim is called on each argument, so passing null for any of the three throws before
            // the window is shown.
            CompleteEfilingServiceOptionText = completeEfilingServiceOptionText.Trim();
            EmployeeFormName = employeeFormName.Trim();
            CompanyFormName = companyFormName.Trim();

            // A null return from the base ShowDialog is mapped to Cancel; otherwise whatever a
            // button handler stored is returned.
            if (!ShowDialog().HasValue)
                CustomDialogResult = MessageBoxResult.Cancel;
            return CustomDialogResult;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Each handler stores its answer before Close, so the value is in place when the modal
            // loop returns to the caller.
            DialogResult = true;
            CustomDialogResult = MessageBoxResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            CustomDialogResult = MessageBoxResult.No;
            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = null;
            // Cancel is stored explicitly rather than relying on the null-return fallback in
            // ShowDialog.
            CustomDialogResult = MessageBoxResult.Cancel;
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Called after the base handler, which is when the window's native handle first
            // exists.
            WindowChromeSystemManager.RemoveAll(this);
        }
    }
}
