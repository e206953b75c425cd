/*
 * Shows any object in a window under a given caption. Show wraps the object and caption in a
 * ViewModel, stores it in Vm, makes the window its own data context and opens it without blocking
 * the caller.
 */
using System.Windows;

namespace AcaPreparer
{
    public partial class PropertyGridWindow
    {
        public PropertyGridWindow.ViewModel Vm { get; set; }

        public PropertyGridWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        public void Show(object item, string caption)
        {
            // Vm raises no change notification, so it is assigned before the data context is set.
            Vm = new PropertyGridWindow.ViewModel()
            {
                Title = caption,
                Item = item,
            };
            this.DataContext = this;
            // This is the parameterless Window.Show overload, not a recursive call.
            this.Show();
        }

        public class ViewModel : DependencyObject
        {
            /// <summary>
            /// Dependency properties let bindings see later changes to Title and Item.
            /// </summary>
            public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(PropertyGridWindow.ViewModel));
            public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(nameof(Item), typeof(object), typeof(PropertyGridWindow.ViewModel));

            public string Title
            {
                get => (string)this.GetValue(TitleProperty);
                set => this.SetValue(TitleProperty, value);
            }

            public object Item
            {
                get => this.GetValue(ItemProperty);
                set => this.SetValue(ItemProperty, value);
            }
        }
    }
}
