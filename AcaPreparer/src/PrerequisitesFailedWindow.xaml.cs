/*
 * A modal dialog that reports a missing prerequisite. ShowDialog(string, string) sets the
 * prerequisite's name and link as dependency properties, which XAML reads through DataContext =
 * this. Retry returns true and Cancel returns false, so the caller can run its check again. The
 * hyperlink opens the link through the shell, and if that throws, the dialog offers to copy the
 * link to the clipboard instead.
 */
using System;
using System.Windows;


namespace AcaPreparer
{
    public partial class PrerequisitesFailedWindow : Window
    {
		/// <summary>
		/// This default is shown only until ShowDialog assigns a name. Passing null replaces the
		/// default with null rather than restoring it.
		/// </summary>
		public static readonly DependencyProperty PrereqIdentifierProperty =
	        DependencyProperty.Register("PrereqIdentifier", typeof(string), typeof(PrerequisitesFailedWindow), new PropertyMetadata("Microsoft Visual C++ Redistributable"));
		public string PrereqIdentifier
		{
			get { return (string)GetValue(PrereqIdentifierProperty); }
			set { SetValue(PrereqIdentifierProperty, value); }
		}

		/// <summary>
		/// Has no default, so the link is null until ShowDialog sets it.
		/// </summary>
		public static readonly DependencyProperty PrereqLinkProperty =
	        DependencyProperty.Register("PrereqLink", typeof(string), typeof(PrerequisitesFailedWindow));
		public string PrereqLink
		{
			get { return (string)GetValue(PrereqLinkProperty); }
			set { SetValue(PrereqLinkProperty, value); }
		}

        public PrerequisitesFailedWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);

            if (Application.Current.MainWindow == null || Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                ShowInTaskbar = true;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            DataContext = this;
        }
        void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }

        internal bool? ShowDialog(string prereqIdentifier, string prereqLink)
        {
            PrereqIdentifier = prereqIdentifier;
            PrereqLink = prereqLink;

            return ShowDialog();
        }

        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null or empty link opens nothing and shows no message.
                if (!string.IsNullOrEmpty(PrereqLink))
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(PrereqLink) { UseShellExecute = true });
            }
            catch
            {
                if (MessageBox.Show("The link could not be followed. Do you want to copy it to the clipboard instead?", "Bratalin ACA Preparer", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                    Clipboard.SetText(PrereqLink);
            }
        }
    }
}
