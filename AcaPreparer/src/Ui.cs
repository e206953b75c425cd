using System;
using System.Threading.Tasks;
using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// The application's UI thread, for work that starts on another thread.
    /// </summary>
    public static class Ui
    {
        private static TaskScheduler m_uiScheduler;

        /// <summary>
        /// Continuations scheduled here run on the UI thread. Taken once, on that thread.
        /// </summary>
        public static TaskScheduler UiScheduler
        {
            get { return m_uiScheduler ?? (m_uiScheduler = Application.Current.Dispatcher.Invoke(() => TaskScheduler.FromCurrentSynchronizationContext())); }
        }

        /// <summary>
        /// Queues the action on the UI thread and does not wait for it, so a caller on another thread
        /// (a log line) never blocks on the UI thread.
        /// </summary>
        public static void Run(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
