/*
 * Gates an export behind a password: the dialog closes with a true DialogResult only when the
 * typed password equals the ExportKey resource, checked from the Continue button or Enter in the
 * password box. A wrong entry fades in the incorrect-password text, sets incorrectVisible and
 * reselects the input for retyping. The next edit to the password fades the message out again and
 * clears the flag.
 */
using System.Windows;
using System.Windows.Input;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for ExportPasswordDialog.xaml
    /// </summary>
    public partial class ExportPasswordDialog : Window
    {
        public ExportPasswordDialog()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
            DataContext = this;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            Continue();
        }

        private void pbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Continue();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Continue()
        {
            if (pbPassword.Password == Properties.Resources.ExportKey)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                ((System.Windows.Media.Animation.Storyboard)FindResource("FadeIn")).Begin(tbIncorrect);
                incorrectVisible = true;
                pbPassword.SelectAll();
                pbPassword.Focus();
            }

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pbPassword.Focus();
        }

        /// <summary>
        /// Set only after a failed attempt, so PasswordChanged starts FadeOut once per shown
        /// message rather than on every keystroke.
        /// </summary>
        bool incorrectVisible;
        private void pbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (incorrectVisible)
            {
                ((System.Windows.Media.Animation.Storyboard)FindResource("FadeOut")).Begin(tbIncorrect);
                incorrectVisible = false;
            }
        }
    }
}
