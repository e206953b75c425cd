/*
 * Shows a loading window on its own STA background thread with its own dispatcher loop, so it
 * keeps drawing while the calling thread is busy. ShowLoading starts that thread and waits until
 * the window object exists. HideLoading only sets a flag on it. The window checks that flag every
 * 100 ms on its own thread and closes itself one second after seeing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Media.Animation;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for IndeterminateLoadingWindow.xaml
    /// </summary>
    public partial class IndeterminateLoadingWindow : Window
    {
        /// <summary>
        /// Non-null from ShowLoading until HideLoading clears it; IsLoadingVisible reports exactly
        /// this.
        /// </summary>
        private static Thread m_uiThread;
        private static IndeterminateLoadingWindow m_window;

        public IndeterminateLoadingWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);

            // HideLoading runs on another thread and only sets a flag, so this timer checks the
            // flag and does the closing on the window's own dispatcher.
            var timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = new  TimeSpan(0, 0, 0, 0, 100),
                IsEnabled = false
            };


            timer.Tick += delegate
            {
                if (this.IsOkToHideWindow)
                {
                    // A hide requested at t=0 is seen within 0.1 s, so the window closes at about
                    // 1.0 to 1.1 s.
                    var timer2 = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = new TimeSpan(0, 0, 1),
                        IsEnabled = false
                    };


                    timer2.Tick += delegate
                    {
                        this.Close();
                        timer2.Stop();
                    };
                    timer2.Start();


                    // Clearing the flag and stopping this timer keep a second close timer from
                    // being started.
                    this.IsOkToHideWindow = false;
                    timer.Stop();
                }
            };
           timer.Start();

           this.DataContext = this;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            WindowChromeSystemManager.RemoveAll(this);
        }


       

        public static void ShowLoading()
        {
            m_uiThread = new Thread(() =>
            {
                m_window = new IndeterminateLoadingWindow();
                m_window.Show();

                runThread();
            });

            // WPF windows need an STA thread, and IsBackground keeps this thread, which
            // Dispatcher.Run never leaves, from holding the process open.
            m_uiThread.SetApartmentState(ApartmentState.STA);
            m_uiThread.IsBackground = true;
            // Reset before Start so the wait below sees only the window created by this call.
            m_window = null;
            m_uiThread.Start();
            // HideLoading sets the window's flag, so the window must exist before this returns.
            while (m_window == null)
                Thread.Sleep(10);
        }

        static void runThread()
        {
            System.Windows.Threading.Dispatcher.Run();
        }

        public static bool IsLoadingVisible
        {
            get { return m_uiThread != null; }
        }

        public static void HideLoading()
        {
            // A second call, or a call with no ShowLoading before it, does nothing.
            if (m_uiThread != null)
            {
                m_window.IsOkToHideWindow = true;
                m_uiThread = null;
            }
        }

        #region ViewModel
        public  class ViewModel : DependencyObject
        {
            public ViewModel()
            {

            }
        }
        #endregion

        public ViewModel Vm { get; set; }

        public bool IsOkToHideWindow { get; set; }
    }
}
