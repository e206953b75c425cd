/*
 * Shows a modal dialog while a supplied action runs as a task, keeping the dialog up for at least
 * 1.5 seconds. The timer sets one flag and the task continuation sets the other, and whichever
 * finishes second closes the window. Call ShowDialog(Action) so the action is stored before the
 * window activates.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using AcaSupport;

namespace AcaPreparer
{
    public partial class SavingDialog
    {
        private Action m_action;
        private bool m_activated;
        private bool m_hasShownLongEnough;
        private bool m_isComplete;

        public SavingDialog()
        {
            InitializeComponent();
            SetWindowIcon.Run( this );
        }

        public void ShowDialog( Action action )
        {
            m_action = action;
            ShowDialog();
        }

        private void Window_Activated( object sender, EventArgs e )
        {
            // Activated fires again each time the window regains focus, so this guard starts the
            // timer and task only once.
            if ( m_activated )
                return;

            m_activated = true;

            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan( 0, 0, 0, 0, 1500 );
            timer.Tick += ( s2, e2 ) =>
            {
                m_hasShownLongEnough = true;
                timer.Stop();
                if ( m_isComplete )
                    Close();
            };
            timer.Start();

            var task = TaskHandler.CreateTask( m_action );
            task.ContinueWith( a =>
            {
                m_isComplete = true;
                // If the action took 400 ms, this returns and the tick at 1500 ms closes; if it
                // took 3 s, the tick set the flag and this closes.
                if ( !m_hasShownLongEnough )
                    return;
                Close();
            }, Ui.UiScheduler );
            task.Start();
        }
    }
}
