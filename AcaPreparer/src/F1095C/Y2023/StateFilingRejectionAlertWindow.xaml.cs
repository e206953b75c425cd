/*
 * Yes/no alert dialog for a state filing rejection, whose title suffix and three message areas are
 * supplied by the caller through dependency properties. The caller sets SingleStateDisplayName
 * before the window loads and assigns TextBlocks to MainMessageTextBlock, OkMessageTextBlock and
 * CancelMessageTextBlock. Each assignment triggers a change callback that replaces the content of
 * tbMessageMain, tbMessageOk or tbMessageCancel. The Loaded handler appends the state name to the
 * title once. OK and Cancel set DialogResult to true or false and close the window, which gives
 * that value to a ShowDialog caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for StateFilingRejectionAlertWindow.xaml
    /// </summary>
    public partial class StateFilingRejectionAlertWindow : Window
    {
        /// <summary>
        /// The state name appended to the window title when the window is loaded.
        /// </summary>
        public string SingleStateDisplayName
        {
            // The registration supplies no default, so this is null until a caller sets it.
            get { return (string)GetValue(SingleStateDisplayNameProperty); }
            set { SetValue(SingleStateDisplayNameProperty, value); }
        }

        /// <summary>
        /// The TextBlock displayed as the Main Message.
        /// </summary>
        public TextBlock MainMessageTextBlock
        {
            // The setter only calls SetValue, and the registered callback then rebuilds
            // tbMessageMain; WPF bindings skip this setter and still reach the callback.
            get { return (TextBlock)GetValue(MainMessageTextBlockProperty); }
            set { SetValue(MainMessageTextBlockProperty, value); }
        }

        /// <summary>
        /// The TextBlock displayed as the OK Message.
        /// </summary>
        public TextBlock OkMessageTextBlock
        {
            get { return (TextBlock)GetValue(OkMessageTextBlockProperty); }
            set { SetValue(OkMessageTextBlockProperty, value); }
        }

        /// <summary>
        /// The TextBlock displayed as the Cancel Message.
        /// </summary>
        public TextBlock CancelMessageTextBlock
        {
            get { return (TextBlock)GetValue(CancelMessageTextBlockProperty); }
            set { SetValue(CancelMessageTextBlockProperty, value); }
        }

        public StateFilingRejectionAlertWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
            // Pointing DataContext at the window lets any binding without an explicit source
            // resolve against this window's own properties.
            DataContext = this;
            // Because the title is changed in Loaded, a SingleStateDisplayName set after
            // construction is still used, provided it is set before Show or ShowDialog.
            this.Loaded += StateFilingRejectionAlertWindow_Loaded;
        }

        private void StateFilingRejectionAlertWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the suffix is appended only once, even if Loaded is raised
            // again.
            this.Loaded -= StateFilingRejectionAlertWindow_Loaded;
            // A null or empty name leaves the title unchanged; otherwise a title of Alert and a
            // name of Ohio become Alert for Ohio. Later changes to the name are not applied.
            if (!string.IsNullOrEmpty(SingleStateDisplayName))
            {
                this.Title = this.Title + " for " + SingleStateDisplayName;
            }
        }


        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// This runs once the native window handle exists, so RemoveAll receives this window after
        /// its handle is created; the base call keeps SourceInitialized raised.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowChromeSystemManager.RemoveAll(this);
        }


        /// <summary>
        /// The dependency property for SingleStateDisplayName. 
        /// </summary>
        public static readonly DependencyProperty SingleStateDisplayNameProperty =
            DependencyProperty.Register("SingleStateDisplayName"
                                        , typeof(string)
                                        , typeof(StateFilingRejectionAlertWindow));

        /// <summary>
        /// The dependency property for MainMessageTextBlock. 
        /// </summary>
        public static readonly DependencyProperty MainMessageTextBlockProperty =
            DependencyProperty.Register("MainMessageTextBlock"
                                        , typeof(TextBlock)
                                        , typeof(StateFilingRejectionAlertWindow)
                                        , new PropertyMetadata((s, e) =>
                                        {
                                            // This runs only when the stored value actually
                                            // changes; if the cast fails, the callback returns
                                            // without touching anything.
                                            StateFilingRejectionAlertWindow sfrA = s as StateFilingRejectionAlertWindow;
                                            if (sfrA == null) return;
                                            // Clearing first removes the previous message, so a
                                            // new TextBlock replaces it instead of following it,
                                            // and assigning null leaves the area empty.
                                            sfrA.tbMessageMain.Inlines.Clear();
                                            TextBlock tempMessageTextBlock = e.NewValue as TextBlock;
                                            if (tempMessageTextBlock != null)
                                            {
                                                // Adding a UIElement to Inlines wraps it in an
                                                // InlineUIContainer, so the caller's TextBlock, with
                                                // its own runs and formatting, is nested inside
                                                // tbMessageMain.
                                                sfrA.tbMessageMain.Inlines.Add(tempMessageTextBlock);
                                            }
                                        }));

        /// <summary>
        /// The dependency property for OkMessageTextBlock. 
        /// </summary>
        public static readonly DependencyProperty OkMessageTextBlockProperty =
            DependencyProperty.Register("OkMessageTextBlock"
                                        , typeof(TextBlock)
                                        , typeof(StateFilingRejectionAlertWindow)
                                        , new PropertyMetadata((s, e) =>
                                        {
                                            StateFilingRejectionAlertWindow sfrA = s as StateFilingRejectionAlertWindow;
                                            if (sfrA == null) return;
                                            // This is the same replace-then-add sequence as the
                                            // main message, applied to tbMessageOk; null empties
                                            // the OK text.
                                            sfrA.tbMessageOk.Inlines.Clear();
                                            TextBlock tempMessageTextBlock = e.NewValue as TextBlock;
                                            if (tempMessageTextBlock != null)
                                            {
                                                sfrA.tbMessageOk.Inlines.Add(tempMessageTextBlock);
                                            }
                                        }));

        /// <summary>
        /// The dependency property for CancelMessageTextBlock. 
        /// </summary>
        public static readonly DependencyProperty CancelMessageTextBlockProperty =
            DependencyProperty.Register("CancelMessageTextBlock"
                                        , typeof(TextBlock)
                                        , typeof(StateFilingRejectionAlertWindow)
                                        , new PropertyMetadata((s, e) =>
                                        {
                                            StateFilingRejectionAlertWindow sfrA = s as StateFilingRejectionAlertWindow;
                                            if (sfrA == null) return;
                                            // The same sequence applies to tbMessageCancel: the
                                            // old content is cleared, then the new TextBlock, if
                                            // any, is nested as an inline.
                                            sfrA.tbMessageCancel.Inlines.Clear();
                                            TextBlock tempMessageTextBlock = e.NewValue as TextBlock;
                                            if (tempMessageTextBlock != null)
                                            {
                                                sfrA.tbMessageCancel.Inlines.Add(tempMessageTextBlock);
                                            }
                                        }));
    }
}
