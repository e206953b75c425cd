/*
 * A modal window that shows the given text in a text box. ShowDialog(string) sets the text before
 * showing the window and discards the dialog result.
 */
using System;
using System.Windows;

namespace AcaPreparer
{
    public partial class SystemVariablesWindow : Window
    {
        public SystemVariablesWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }

        public void ShowDialog(string text)
        {
            textbox.Text = text;
            ShowDialog();
        }
    }
}
