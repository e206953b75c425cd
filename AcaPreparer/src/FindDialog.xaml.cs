/*
 * A modeless find-and-replace window that collects search text and options in Vm and passes them
 * to callbacks stored by Show(bool, ...). It also manages focus. Each activation tries to focus
 * the find box, and after each Find the window brings itself back to the front. Vm is created once
 * in the constructor, so entered text and options last as long as the window does. The base Show()
 * leaves the callbacks unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AcaPreparer
{
  public partial class FindDialog : Window
  {
    /// <summary>
    /// Cast to int for SelectedIndex, so FindMode is 0 and ReplaceMode is 1.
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
    /// Null until Show(bool, ...) stores them; the button handlers call them directly.
    /// </summary>
    private Action<string, bool, bool> m_findMethod;
    private Action<string, string, bool, bool, bool> m_replaceMethod;

    public FindDialog()
    {
      InitializeComponent();

      SetWindowIcon.Run(this);

      Vm = new ViewModel();

      DataContext = this;
    }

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

    /// <summary>
    /// Runs each time the window becomes active, so coming back to the window puts the cursor in
    /// the find box again.
    /// </summary>
    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);

      try
      {
        FindTextbox.Focus();
      }
      catch
      {
        // The framework will sometimes gag with an exception while setting focus due to weird internal things going on.
        // That's okay. When it happens, the user will have to click on the textbox manually. It's an edge case for 
        // when the user is using a cell reference error and then refocuses in the AcaPreparer window to find the error. 
        // The textbox doesn't have focus at that time.
      }
    }

    private void DoneButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void FindButton_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(Vm.FindText))
      {
        MessageBox.Show("Enter text to search for.", "Find", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      // The window is brought back only after the callback returns, by a timer that fires later on
      // the dispatcher once the current click handling is finished.
      m_findMethod(Vm.FindText, Vm.IsMatchCaseSelected, Vm.IsMatchEntireCellContentsSelected);

      // TimeSpan(0, 0, 0, 0, 100) is 100 milliseconds. Each click makes a new timer, which stops
      // itself on its first tick and so fires once.
      var timer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 100), IsEnabled = false};
      timer.Tick += (s, e2) =>
        {
          timer.Stop();
          Activate();
          // Setting Topmost to true and straight back to false raises the window above the others
          // without leaving it always on top.
          Topmost = true;
          Topmost = false;
          this.Focus();
        };
      timer.Start();
    }

    private void ReplaceAllButton_Click(object sender, RoutedEventArgs e)
    {
      // True here and false in ReplaceButton_Click is the only difference between the two replace
      // buttons. FindText and ReplaceText go through as is, null if never typed.
      m_replaceMethod(Vm.FindText, Vm.ReplaceText, Vm.IsMatchCaseSelected, Vm.IsMatchEntireCellContentsSelected, true);
    }

    private void ReplaceButton_Click(object sender, RoutedEventArgs e)
    {
      m_replaceMethod(Vm.FindText, Vm.ReplaceText, Vm.IsMatchCaseSelected, Vm.IsMatchEntireCellContentsSelected, false);
    }
  }
}
