using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Gets or sets the Vm (ViewModel)
        /// </summary>
        public AboutDialog.ViewModel Vm { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutDialog"/> class.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
            Vm = new ViewModel()
            {
                Title = ((AssemblyTitleAttribute)Assembly.GetEntryAssembly().GetCustomAttribute(typeof(AssemblyTitleAttribute))).Title,
                Version = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                Copyright = ((AssemblyCopyrightAttribute)Assembly.GetEntryAssembly().GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright
            };
            // The window is its own DataContext, so the XAML binds through Vm, as in Vm.Title.
            this.DataContext = this;
        }

        /// <summary>
        /// The OK button only closes the dialog; it returns no result.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Class for the AboutDialog
        /// </summary>
        public class ViewModel : DependencyObject
        {
            /// <summary>
            /// The title dependency property
            /// </summary>
            public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register("Title", typeof(string), typeof(ViewModel));

            /// <summary>
            /// The version dependency property
            /// </summary>
            public static readonly DependencyProperty VersionProperty =
                DependencyProperty.Register("Version", typeof(string), typeof(ViewModel));

            /// <summary>
            /// The copyright dependency property
            /// </summary>
            public static readonly DependencyProperty CopyrightProperty =
                DependencyProperty.Register("Copyright", typeof(string), typeof(ViewModel));

            /// <summary>
            /// Gets or sets the title
            /// </summary>
            public string Title
            {
                get { return (string)GetValue(TitleProperty); }
                set { SetValue(TitleProperty, value); }
            }

            /// <summary>
            /// Gets or sets the version number
            /// </summary>
            public string Version
            {
                get { return (string)GetValue(VersionProperty); }
                set { SetValue(VersionProperty, value); }
            }

            /// <summary>
            /// Gets or sets the copyright
            /// </summary>
            public string Copyright
            {
                get { return (string)GetValue(CopyrightProperty); }
                set { SetValue(CopyrightProperty, value); }
            }
        }
    }
}
