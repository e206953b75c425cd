using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// The company step's state pages (the Federal page and one page per state filed), shown one at
    /// a time in the company UI's frame. Pages are kept in order of their indent (the Federal page
    /// 1, DC 2, the states 3) and, within one indent, by their IPageSortHelper name.
    /// </summary>
    public class StatePageManager
    {
        private readonly List<Page> m_pages = new List<Page>();
        private readonly Dictionary<Page, int> m_indents = new Dictionary<Page, int>();
        private Frame m_frame;

        public IEnumerable<Page> Pages
        {
            get { return m_pages; }
        }

        /// <summary>
        /// The page shown in the frame; null when there is none.
        /// </summary>
        public Page CurrentPage
        {
            get { return m_frame?.Content as Page; }
        }

        /// <summary>
        /// Shows the pages in frame, the first one first. Pages added before (the company UI adds
        /// its saved states' pages while it takes the window's view model, before it hands over
        /// its frame) stay.
        /// </summary>
        public void Init(Frame frame)
        {
            m_frame = frame;
            m_frame.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            m_frame.Content = null;
            FirstPage();
        }

        /// <summary>
        /// Adds page in its place by indent and name; insertSelection shows it.
        /// </summary>
        public void AddPage(Page page, int indent, bool insertSelection = false)
        {
            int index = m_pages.FindIndex(p => m_indents[p] > indent
                || (m_indents[p] == indent && string.Compare(sortName(p), sortName(page), System.StringComparison.CurrentCultureIgnoreCase) > 0));
            InsertPage(index < 0 ? m_pages.Count : index, page, indent, insertSelection);
        }

        /// <summary>
        /// Puts page at index; insertSelection shows it, and the first page is shown when none is.
        /// </summary>
        public void InsertPage(int index, Page page, int indent = 1, bool insertSelection = false)
        {
            m_pages.Insert(index, page);
            m_indents[page] = indent;
            if (insertSelection || CurrentPage == null)
                show(page);
        }

        /// <summary>
        /// Drops page; when it was shown, the page that took its place (or the last one) is shown.
        /// </summary>
        public void RemovePage(Page page)
        {
            int index = m_pages.IndexOf(page);
            if (index < 0)
                return;

            m_pages.RemoveAt(index);
            m_indents.Remove(page);
            if (CurrentPage == page)
                show(m_pages.Count == 0 ? null : m_pages[System.Math.Min(index, m_pages.Count - 1)]);
        }

        public void FirstPage()
        {
            if (m_pages.Count > 0)
                show(m_pages[0]);
        }

        public void PreviousPage()
        {
            int index = m_pages.IndexOf(CurrentPage);
            if (index > 0)
                show(m_pages[index - 1]);
        }

        public void NextPage()
        {
            int index = m_pages.IndexOf(CurrentPage);
            if (index >= 0 && index < m_pages.Count - 1)
                show(m_pages[index + 1]);
        }

        public void LastPage()
        {
            if (m_pages.Count > 0)
                show(m_pages[m_pages.Count - 1]);
        }

        private void show(Page page)
        {
            if (m_frame != null)
                m_frame.Content = page;
        }

        private static string sortName(Page page)
        {
            return (page as IPageSortHelper)?.PageName ?? "";
        }
    }
}
