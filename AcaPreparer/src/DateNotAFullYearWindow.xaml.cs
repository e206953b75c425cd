/*
 * Window that reports a start date, end date and form name. The caller supplies all three through
 * the internal ShowDialog overload, which stores them in dependency properties and then opens the
 * window modally. The window is its own DataContext, so its bindings read these properties
 * directly, and its button only closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer;

/// <summary>
/// Interaction logic for DateNotAFullYearWindow.xaml
/// </summary>
public partial class DateNotAFullYearWindow
{
	/// <summary>
	/// Values live in the dependency property store, so changes made after the window is shown
	/// still reach bound elements.
	/// </summary>
	public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
			"StartDateProperty",
			typeof(DateTime),
			typeof(DateNotAFullYearWindow));

	public DateTime StartDate
	{
		get => (DateTime)GetValue(StartDateProperty);
		set => SetValue(StartDateProperty, value);
	}

	public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register(
			"EndDateProperty",
			typeof(DateTime),
			typeof(DateNotAFullYearWindow));

	public DateTime EndDate
	{
		get => (DateTime)GetValue(EndDateProperty);
		set => SetValue(EndDateProperty, value);
	}

	public static readonly DependencyProperty FormNameProperty = DependencyProperty.Register(
			"FormNameProperty",
			typeof(string),
			typeof(DateNotAFullYearWindow));

	public string FormName
	{
		get => (string)GetValue(FormNameProperty);
		set => SetValue(FormNameProperty, value);
	}

	public DateNotAFullYearWindow()
	{
		InitializeComponent();
		SetWindowIcon.Run(this);
		// Set after InitializeComponent, so the bindings that XAML created resolve against this
		// window.
		this.DataContext = this;
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		// OnSourceInitialized fires once the native window handle exists, so the chrome call runs
		// only after base setup.
		base.OnSourceInitialized(e);
		WindowChromeSystemManager.RemoveAll(this);
	}

	private void Button_Click(object sender, RoutedEventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// The values must be set before the blocking ShowDialog call. Button_Click never sets
	/// DialogResult, so a close through it returns false.
	/// </summary>
	internal bool? ShowDialog(DateTime startDate, DateTime endDate, string formName)
	{
		this.StartDate = startDate;
		this.EndDate = endDate;
		this.FormName = formName;
		return this.ShowDialog();
	}
}
