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
        /// Runs the action on the UI thread and waits for it; on the UI thread it runs at once.
        /// </summary>
        public static void Run(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
