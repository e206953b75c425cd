using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer
{
	public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(object),
				typeof(PropertyChangeNotifier),
				new FrameworkPropertyMetadata(null, OnPropertyChanged));

		private readonly WeakReference _propertySource;

		// Create a new PropertyObserver object for a source object and proerty path.
		// For example, to observer the IsMouseOver property of a UIElement source:
		// new PropertyObserver(this, "IsMouseOver")
		public PropertyChangeNotifier(DependencyObject propertySource, string path)
			: this(propertySource, new PropertyPath(path))
		{
		}

		// Create a new PropertyObserver object for a source object and dependency property.
		// For example, to observer the IsMouseOver property of a UIElement source:
		// new PropertyObserver(this, UIElement.IsMouseOverProperty)
		public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
			: this(propertySource, new PropertyPath(property))
		{
		}

		// Create a new PropertyObserver object for a source object and property path.
		public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
		{
			if (propertySource == null)
				throw new ArgumentNullException("propertySource");

			if (property == null)
				throw new ArgumentNullException("property");

			_propertySource = new WeakReference(propertySource);
			var binding = new Binding
			{
				Path = property,
				Mode = BindingMode.OneWay,
				Source = propertySource
			};
			// The OneWay binding makes Value follow the source. Assigning Value directly replaces
			// this binding and stops tracking.
			BindingOperations.SetBinding(this, ValueProperty, binding);
		}

		// Get the source object.
		public DependencyObject PropertySource
		{
			get
			{
				try
				{
					// Returns null once the source has been collected.
					return _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The dependency property system calls this only when the value actually differs. The
		/// first evaluation happens inside the constructor, before anyone can subscribe.
		/// </summary>
		private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var pcn = (PropertyChangeNotifier)d;
			if (pcn.ValueChanged != null)
			{
				pcn.ValueChanged(pcn, EventArgs.Empty);
			}
		}

		[Description("Returns/sets the value of the property")]
		[Category("Behavior")]
		[Bindable(true)]
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public event EventHandler ValueChanged;

		/// <summary>
		/// Removing the binding stops further ValueChanged events.
		/// </summary>
		public void Dispose()
		{
			BindingOperations.ClearBinding(this, ValueProperty);
		}

	}
}
