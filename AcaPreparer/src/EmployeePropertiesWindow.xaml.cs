/*
 * A WPF window shows one employee's properties and lets the user step backwards and forwards
 * through the company's employee list. Init must set the company before the back and next buttons
 * can work. OnSelectedEmployeeChanged moves the change subscription to the newly shown employee.
 * The window is its own DataContext, so bindings reach data through Vm, and resetting DataContext
 * makes them re-read.
 */
namespace AcaPreparer
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows;

	using System.ComponentModel;
	using Cursors = System.Windows.Input.Cursors;
	using GroupBox = System.Windows.Controls.GroupBox;
	using HorizontalAlignment = System.Windows.HorizontalAlignment;
	using Match = System.Text.RegularExpressions.Match;
	using Regex = System.Text.RegularExpressions.Regex;
	using Thickness = System.Windows.Thickness;
	using VerticalAlignment = System.Windows.VerticalAlignment;
	using Visibility = System.Windows.Visibility;
	using System.Windows.Controls;
	using AcaSupport;
	using System.Linq.Expressions;
	using System.Windows.Markup;

	public partial class EmployeePropertiesWindow : Window, IComponentConnector
	{
		public ViewModel Vm
		{
			get;
			set;
		}

		public EmployeePropertiesWindow()
		{
			InitializeComponent();
			this.Vm = new ViewModel();
			DataContext = this;
			SetWindowIcon.Run(this);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close and hiding keeps this instance alive so it can be shown again.
			e.Cancel = true;
			Hide();
		}

		public void OnSelectedEmployeeChanged(dynamic employee)
		{
			// Unsubscribing from the old employee first stops its changes from refreshing this
			// window; each employee must implement INotifyPropertyChanged or the cast throws.
			if (Vm.Employee != null)
			{
				((INotifyPropertyChanged)Vm.Employee).PropertyChanged -= onEmployeePropertyChanged;
			}
			((INotifyPropertyChanged)employee).PropertyChanged += onEmployeePropertyChanged;
			Vm.Employee = employee;
			Vm.EmployeeProperties = employee.Properties;
		}

		private void onEmployeePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Clearing and restoring DataContext makes every binding re-read, since Company and
			// Employee are plain properties that send no change notices.
			DataContext = null;
			DataContext = this;
		}

		private void backButton_Click(object sender, RoutedEventArgs e)
		{
			var index = Vm.Company.Employees.IndexOf(Vm.Employee);
			// Index 0 (first employee) or -1 (not in the list) has no predecessor, so nothing
			// changes.
			if (index < 1)
				return;

			OnSelectedEmployeeChanged(Vm.Company.Employees[index - 1]);
			DataContext = null;
			DataContext = this;
		}

		private void nextButton_Click(object sender, RoutedEventArgs e)
		{
			var index = Vm.Company.Employees.IndexOf(Vm.Employee);
			// With 5 employees, index 4 is the last and stops here; -1 means the current employee
			// is not in the list.
			if (index < 0 || index >= Vm.Company.Employees.Count - 1)
				return;

			OnSelectedEmployeeChanged(Vm.Company.Employees[index + 1]);
			DataContext = null;
			DataContext = this;
		}

		public void Init(AcaDoc acaDoc)
		{
			Vm.Company = acaDoc.Company;
		}

		public class ViewModel : DependencyObject
		{
			public static DependencyProperty EmployeePropertiesProperty = DependencyProperty.Register("EmployeeProperties", typeof(ObservableCollection<Entity.EntityProperty>), typeof(ViewModel));

			public ObservableCollection<Entity.EntityProperty> EmployeeProperties
			{
				get
				{
					return (ObservableCollection<Entity.EntityProperty>)GetValue(EmployeePropertiesProperty);
				}
				set
				{
					SetValue(EmployeePropertiesProperty, value);
				}
			}

			public dynamic Company
			{
				get;
				set;
			}

			public dynamic Employee
			{
				get;
				set;
			}
		}
	}
}
