/*
 * Image subclass that adds a bindable IsRunning flag, registered without metadata, so it defaults
 * to false.
 */
using System.Windows;
using System.Windows.Controls;


namespace AcaPreparer
{
    public class MyImage : Image
    {
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register("IsRunning", typeof(bool), typeof(MyImage));

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }
    }
}
