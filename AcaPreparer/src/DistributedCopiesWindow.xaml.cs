/*
 * Yes/No/Cancel prompt that returns three answers: each button stores true, false or null in
 * m_dialogResult2 and closes the window, and ShowDialog2 returns that field once the modal
 * ShowDialog ends.
 */
using System;
using System.Windows;

namespace AcaPreparer;

public partial class DistributedCopiesWindow : Window
{
	private bool? m_dialogResult2;

	public DistributedCopiesWindow()
	{
		this.InitializeComponent();
		SetWindowIcon.Run(this);
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		WindowChromeSystemManager.RemoveAll(this);
	}

	public bool? ShowDialog2()
	{
		// The base result is ignored; any close that skips the three buttons leaves the field at
		// its default null, the same as Cancel.
		this.ShowDialog();
		return this.m_dialogResult2;
	}

	private void YesButton_Click(object sender, RoutedEventArgs e)
	{
		this.m_dialogResult2 = true;
		this.Close();
	}

	private void NoButton_Click(object sender, RoutedEventArgs e)
	{
		this.m_dialogResult2 = false;
		this.Close();
	}

	private void CancelButton_Click(object sender, RoutedEventArgs e)
	{
		this.m_dialogResult2 = null;
		this.Close();
	}
}
