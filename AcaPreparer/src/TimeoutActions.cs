using System;
using System.Windows.Threading;

namespace AcaPreparer
{
    public static class TimeoutActions
    {
        /// <summary>
        /// Runs the action once on the calling thread's dispatcher after the timeout has passed.
        /// </summary>
        public static void RunOnTimeout(TimeSpan timeout, Action action)
        {
            var timer = new DispatcherTimer { Interval = timeout };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
