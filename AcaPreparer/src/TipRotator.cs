/*
 * Loads tips from a tab-separated file and shows them one at a time in the preparer window's view
 * model, moving to the next tip every minute through a dispatcher timer. Only lines whose first
 * column matches the short name of the primary transmission form or the primary form set are kept.
 * Start must run before the other public methods, since it fills the list and creates the timer.
 * The shared state is the current tip type plus m_lastTipIndex, the Index of the tip on display,
 * which every step reads and moves forward or back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace AcaPreparer
{
    public static class TipRotator
    {
        private static List<Tip> m_tips;
        private static DispatcherTimer m_timer;
        /// <summary>
        /// Holds 0 before the first tip is shown, because Index values start at 1.
        /// </summary>
        private static int m_lastTipIndex;
        public enum TipType { Company, Employee }
        private static TipType m_tipType;

        public static void Start()
        {
            loadTips();

            startRotateThread();
        }

        private static void startRotateThread()
        {
            // The timer stays disabled until the first tip has been shown, so no tick can run
            // first.
            m_timer = new DispatcherTimer()
                          {
                              Interval = new TimeSpan(hours: 0, minutes: 1, seconds: 0),
                              IsEnabled = false
                          };
            m_timer.Tick += (s, e) => setNextTip();

            setNextTip();
            m_timer.Start();
        }

        private static void loadTips()
        {
            m_tips = new List<Tip>();
            // First throws if no primary form of this type exists.
            string companyFormName = BratalinSettings.FormSeries.Forms.Where(f => f.FormType == AcaSupport.FormType.AcaTransmission && f.IsPrimary).First().ShortFormName;
            string employeeFormName = BratalinSettings.FormSeries.Forms.Where(f => f.FormType == AcaSupport.FormType.FormSet && f.IsPrimary).First().ShortFormName;
            string[] strTips = File.ReadAllLines(BratalinSettings.Paths.TipsFilePath);
            int index = 0;
            foreach (string strTip in strTips)
            {
                List<string> tokens = strTip.Split("\t".ToCharArray()).ToList();
                TipType tipType;
                // The skip happens before tokens[1] is read, so only kept lines need a second
                // column.
                if (tokens[0] == companyFormName)
                    tipType = TipType.Company;
                else if (tokens[0] == employeeFormName)
                    tipType = TipType.Employee;
                else
                    continue;
                // Index counts kept tips only, so the list is in ascending Index order, which
                // getNextTip and GoBack rely on.
                Tip tip = new Tip() { Index = ++index, TipType = tipType, TipText = tokens[1] };
                if (tokens.Count > 2)
                    tip.Url = tokens[2];
                m_tips.Add(tip);
            }
        }

        public static void SetTipType(TipType tipType)
        {
            m_tipType = tipType;
            // The display keeps the old tip until the next tick or a GoNext or GoBack call.
            m_lastTipIndex = 0;
        }

        /// <summary>
        /// Wraps around: with Company tips at Index 2 and 5 and 5 showing, no later tip exists, so
        /// the index resets to 0 and tip 2 is shown.
        /// </summary>
        private static void setNextTip()
        {
            Tip nextTip = getNextTip();
            if (nextTip == null)
            {
                // No more tips available for this tip type, start over...
                m_lastTipIndex = 0;
                nextTip = getNextTip();
            }
            if (nextTip == null)
            {
                // There are no tips available for this tip type...
                PreparerWindow.Instance.Vm.CurrentTip = null;
                PreparerWindow.Instance.Vm.CurrentTipUrl = null;
                return;
            }
            m_lastTipIndex = nextTip.Index;
            PreparerWindow.Instance.Vm.CurrentTip = nextTip.TipText;
            PreparerWindow.Instance.Vm.CurrentTipUrl = nextTip.Url;
        }

        public static void GoBack()
        {
            // Stopping and restarting the timer gives the newly shown tip a full minute.
            m_timer.Stop();

            // Go back up to two tips...
            for (int i = 0; i < 2; ++i)
            {
                // Steps back twice because setNextTip then moves forward one. With tips 2, 5 and 7
                // and 7 showing, the steps reach 5 and then 2, and 5 is displayed. With 2 showing,
                // the first step wraps to 7 and the second reaches 5, so 7 is displayed.
                Tip lastTip = m_tips.Where(t => t.Index < m_lastTipIndex && t.TipType == m_tipType).LastOrDefault();
                if (lastTip == null)
                    lastTip = m_tips.Where(t => t.TipType == m_tipType).LastOrDefault();
                if (lastTip != null)
                    m_lastTipIndex = lastTip.Index;
            }

            // Display the new tip...
            setNextTip();

            m_timer.Start();
        }

        public static void GoNext()
        {
            m_timer.Stop();

            setNextTip();

            m_timer.Start();
        }

        private static Tip getNextTip()
        {
            return m_tips.Where(t => t.Index > m_lastTipIndex && t.TipType == m_tipType).FirstOrDefault();
        }

        private class Tip
        {
            public int Index { get; set; }
            public TipType TipType { get; set; }
            public string TipText { get; set; }
            public string Url { get; set; }
        }
    }
}
