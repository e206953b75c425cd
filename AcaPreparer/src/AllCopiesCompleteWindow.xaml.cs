/*
 * A plain notice window with no data of its own. It binds to itself, applies the shared window
 * icon, and strips its system chrome once the native window exists. Clicking OK closes it.
 */
namespace AcaPreparer
{
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


/// <summary>
/// Interaction logic for AllCopiesCompleteWindow.xaml
/// </summary>
public partial class AllCopiesCompleteWindow : Window
{
        public ViewModel Vm { get; set; }

        public AllCopiesCompleteWindow()
	    {
            this.InitializeComponent();

            Vm = new ViewModel();

            DataContext = this;

            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // This runs after the base call, because the native window handle only exists from
            // this point on.
            WindowChromeSystemManager.RemoveAll(this);
        }



        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        public class ViewModel
        {
        }
    }
}
