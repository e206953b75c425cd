/*
 * Notice window carrying the current form set's display name, read once at construction; OK only
 * closes it, and window chrome handling runs once the native handle exists.
 */
using System;
using System.Windows;

namespace AcaPreparer;

/// <summary>
/// Interaction logic for CopiesAlreadyDistributedWindow.xaml
/// </summary>
public partial class CopiesAlreadyDistributedWindow
{
	public ViewModel? Vm { get; set; }
	public CopiesAlreadyDistributedWindow()
	{
		InitializeComponent();
		this.Vm = new ViewModel()
		{
			SessionFormName = BratalinSettings.FormSeries.DisplayFormSetName
		};
		// Bindings resolve against the window itself, so they reach the name through
		// Vm.SessionFormName.
		this.DataContext = this;
		AcaPreparer.SetWindowIcon.Run(this);
	}
	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		WindowChromeSystemManager.RemoveAll(this);
	}

	private void OKButton_Click(object sender, RoutedEventArgs e)
	{
		this.Close();
	}

	public class ViewModel
	{
		public string? SessionFormName { get; set; }
	}
}
