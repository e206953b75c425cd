/*
 * A modeless find-and-replace window that only gathers search options and hands them to callbacks
 * from the caller. The constructor creates one Vm and binds the window to it, so typed text and
 * checkbox choices persist across clicks. The caller must open it with Show(bool, ...) rather than
 * the base Show(), because that overload stores the two callbacks the Find and Replace buttons
 * invoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
  public partial class FindAndReplaceDialog : Window
  {
    /// <summary>
    /// The enum order fixes the numbers stored in SelectedIndex: FindMode is 0 and ReplaceMode is
    /// 1.
    /// </summary>
    public enum Mode
    {
      FindMode, ReplaceMode
    };

    public class ViewModel : DependencyObject
    {
      public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ViewModel));
      public static readonly DependencyProperty FindTextProperty = DependencyProperty.Register("FindText", typeof(string), typeof(ViewModel));
      public static readonly DependencyProperty ReplaceTextProperty = DependencyProperty.Register("ReplaceText", typeof(string), typeof(ViewModel));
      public static readonly DependencyProperty IsMatchCaseSelectedProperty = DependencyProperty.Register("IsMatchCaseSelected", typeof(bool), typeof(ViewModel));
      public static readonly DependencyProperty IsMatchEntireCellContentsSelectedProperty = DependencyProperty.Register("IsMatchEntireCellContentsSelected", typeof(bool), typeof(ViewModel));

      public int SelectedIndex
      {
        get { return (int)GetValue(SelectedIndexProperty); }
        set { SetValue(SelectedIndexProperty, value); }
      }

      public string FindText
      {
        get { return (string)GetValue(FindTextProperty); }
        set { SetValue(FindTextProperty, value); }
      }

      public string ReplaceText
      {
        get { return (string)GetValue(ReplaceTextProperty); }
        set { SetValue(ReplaceTextProperty, value); }
      }

      public bool IsMatchCaseSelected
      {
        get { return (bool)GetValue(IsMatchCaseSelectedProperty); }
        set { SetValue(IsMatchCaseSelectedProperty, value); }
      }

      public bool IsMatchEntireCellContentsSelected
      {
        get { return (bool)GetValue(IsMatchEntireCellContentsSelectedProperty); }
        set { SetValue(IsMatchEntireCellContentsSelectedProperty, value); }
      }
    }

    public ViewModel Vm { get; set; }

    /// <summary>
    /// Both are set only in Show(bool, ...). The find callback receives the find text, match case
    /// and match entire cell contents, in that order.
    /// </summary>
    private Action<string, bool, bool> m_findMethod;
    private Action<string, string, bool, bool, bool> m_replaceMethod;

    public FindAndReplaceDialog()
    {
      InitializeComponent();

      SetWindowIcon.Run(this);

      Vm = new ViewModel();

      DataContext = this;
    }

    /// <summary>
    /// The base Show() returns at once. A Window that has been closed cannot be shown again, so
    /// reopening needs a new instance.
    /// </summary>
    public void Show(bool isReplaceMode, Action<string, bool, bool> findMethod, Action<string, string, bool, bool, bool> replaceMethod)
    {
      if (isReplaceMode)
      {
        Vm.SelectedIndex = (int)Mode.ReplaceMode;
      }
      else
      {
        Vm.SelectedIndex = (int)Mode.FindMode;
      }

      m_findMethod = findMethod;
      m_replaceMethod = replaceMethod;

      Show();
    }

    private void DoneButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void FindButton_Click(object sender, RoutedEventArgs e)
    {
      // FindText is null until the user types, so this check also covers an untouched box. The
      // find callback is never called with empty text.
      if (string.IsNullOrEmpty(Vm.FindText))
      {
        MessageBox.Show("Enter text to search for.", "Find", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      m_findMethod(Vm.FindText, Vm.IsMatchCaseSelected, Vm.IsMatchEntireCellContentsSelected);
    }

    private void ReplaceAllButton_Click(object sender, RoutedEventArgs e)
    {
      // The final argument is true here and false in ReplaceButton_Click, which is the only
      // difference between the two buttons. ReplaceText is passed as is and is null if never
      // typed.
      m_replaceMethod(Vm.FindText, Vm.ReplaceText, Vm.IsMatchCaseSelected, Vm.IsMatchEntireCellContentsSelected, true);
    }

    private void ReplaceButton_Click(object sender, RoutedEventArgs e)
    {
      m_replaceMethod(Vm.FindText, Vm.ReplaceText, Vm.IsMatchCaseSelected, Vm.IsMatchEntireCellContentsSelected, false);
    }
  }
}
