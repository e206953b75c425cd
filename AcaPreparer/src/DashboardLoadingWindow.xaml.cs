/*
 * A loading window that runs on its own background STA thread with its own dispatcher loop, so it
 * stays live while the calling thread is busy. ShowLoading starts that thread and blocks until the
 * window exists. HideLoading only sets a flag on the window, which the window's own timer polls on
 * its thread. Once the flag is seen, the window closes one second later. The static thread and
 * window fields are shared state, so calls are expected in the order ShowLoading, then
 * HideLoading.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AcaPreparer
{
    /// <summary>
    /// Interaction logic for DashboardLoadingWindow.xaml
    /// </summary>
    public partial class DashboardLoadingWindow : Window
    {
        public ViewModel Vm { get; set; }
        /// <summary>
        /// HideLoading sets this from another thread. The window's timer reads it on the window's
        /// own thread, so nothing outside that thread touches the window.
        /// </summary>
        public bool IsOkToHideWindow { get; set; }
        public DashboardLoadingWindow ()
        {
            this.InitializeComponent();

            SetWindowIcon.Run(this);

            // The timer polls every 100 ms. When the flag is set, a one-shot 1-second timer closes
            // the window. With HideLoading at time 0, the window therefore closes between about
            // 1.0 and 1.1 seconds later.
            DispatcherTimer timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100), IsEnabled = false };
            timer.Tick += (s, e) =>
            {
                if (IsOkToHideWindow)
                {
                    var t = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1), IsEnabled = false };
                    t.Tick += (s2, e2) =>
                    {
                        this.Close();
                        t.Stop();
                    };
                    t.Start();
                    // Resetting the flag and stopping the poll ensures that only one close timer
                    // is ever started.
                    IsOkToHideWindow = false;
                    timer.Stop();
                }
            };

            timer.Start();
                
            this.DataContext = this;
        }
        static Thread m_uiThread = null;
        static DashboardLoadingWindow m_window = null;
        public static void ShowLoading()
        {
              m_uiThread
                  = new Thread(new ThreadStart(() =>
                    {
                        m_window = new DashboardLoadingWindow();
                        m_window.Show();
                        // The dispatcher loop keeps this thread alive and processes the window's
                        // messages and timers until the thread ends.
                        runThread();
                    }));
            m_uiThread.SetApartmentState(ApartmentState.STA);
            m_uiThread.IsBackground = true;
            // The field is cleared before the thread starts, so the wait below waits for this
            // call's window and not for one left from an earlier call.
            m_window = null;
            m_uiThread.Start();
            // HideLoading sets the window's flag, so the window must exist before this returns.
            while (m_window == null)
                Thread.Sleep(10);
        }
        [System.Diagnostics.DebuggerHidden]
        static void runThread()
        {
            
            System.Windows.Threading.Dispatcher.Run();
        }
        /// <summary>
        /// This is true from ShowLoading until HideLoading is called, not until the window has
        /// actually closed.
        /// </summary>
        public static bool IsLoadingVisible
        {
            get { return m_uiThread != null; }
        }
        public static void HideLoading()
        {
            // The thread reference is cleared, so a repeated call does nothing.
            if (m_uiThread != null)
            {
                m_window.IsOkToHideWindow = true;
                m_uiThread = null;
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowChromeSystemManager.RemoveAll(this);
        }

        public class ViewModel : DependencyObject
        {
        }
    }
}
