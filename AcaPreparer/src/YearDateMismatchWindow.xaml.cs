/*
 * Window that warns about a filing year together with a start date, end date and form name. The
 * caller supplies all four through the internal ShowDialog overload, which stores them in
 * dependency properties and then opens the window modally. Because the window is its own
 * DataContext, its bindings read those properties directly. Its button only closes the window, and
 * window chrome handling runs once the native handle exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer;

/// <summary>
/// Interaction logic for YearDateMismatchWindow.xaml
/// </summary>
public partial class YearDateMismatchWindow
{
	/// <summary>
	/// Each value lives in the dependency property store, so a change after the window is shown
	/// still reaches bound elements.
	/// </summary>
	public static readonly DependencyProperty FilingYearProperty = DependencyProperty.Register(
		"FilingYearProperty",
		typeof(int),
		typeof(YearDateMismatchWindow));

	public int FilingYear
	{
		get => (int)GetValue(FilingYearProperty);
		set => SetValue(FilingYearProperty, value);
	}

	public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
			"StartDateProperty",
			typeof(DateTime),
			typeof(YearDateMismatchWindow));

	public DateTime StartDate
	{
		get => (DateTime)GetValue(StartDateProperty);
		set => SetValue(StartDateProperty, value);
	}

	public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register(
			"EndDateProperty",
			typeof(DateTime),
			typeof(YearDateMismatchWindow));

	public DateTime EndDate
	{
		get => (DateTime)GetValue(EndDateProperty);
		set => SetValue(EndDateProperty, value);
	}

	public static readonly DependencyProperty FormNameProperty = DependencyProperty.Register(
			"FormNameProperty",
			typeof(string),
			typeof(YearDateMismatchWindow));
	public string FormName
	{
		get => (string)GetValue(FormNameProperty);
		set => SetValue(FormNameProperty, value);
	}

	public YearDateMismatchWindow()
	{
		InitializeComponent();
		SetWindowIcon.Run(this);
		// Set after InitializeComponent, so the bindings that XAML created resolve against this
		// window.
		this.DataContext = this;
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		WindowChromeSystemManager.RemoveAll(this);
	}

	private void Button_Click(object sender, RoutedEventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// All four values are set before the blocking ShowDialog call; Button_Click never sets
	/// DialogResult, so a close through it returns false.
	/// </summary>
	internal bool? ShowDialog(int filingYear, DateTime startDate, DateTime endDate, string formName)
	{
		this.FilingYear = filingYear;
		this.StartDate = startDate;
		this.EndDate = endDate;
		this.FormName = formName;
		return this.ShowDialog();
	}
}
