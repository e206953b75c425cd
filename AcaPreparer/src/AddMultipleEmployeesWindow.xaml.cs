/*
 * Modal prompt that collects a positive count, rejects anything else on Add, and writes the
 * accepted value into the caller's ref argument.
 */
using System;
using System.Windows;
using AcaSupport;

namespace AcaPreparer
{
    public partial class AddMultipleEmployeesWindow : Window
    {
        public AddMultipleEmployeesWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowChromeSystemManager.RemoveAll(this);
        }

        /// <summary>
        /// On confirmation the text is parsed without a guard, which relies on AddButton_Click
        /// having closed with true only after TryParse succeeded; on cancel it returns false and
        /// leaves numberToAdd untouched.
        /// </summary>
        public bool ShowDialog(ref int numberToAdd)
        {
            if (ShowDialog() != true) return false;
            numberToAdd = int.Parse(this.textbox.Text);
            return true;
        }

        #region Button Handling
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            int numberToAdd;
            // Both failed parsing (e.g. "abc" or overflow) and values of 0 or less show the
            // message and return without closing.
            if (!int.TryParse(this.textbox.Text, out numberToAdd) || numberToAdd <= 0)
            {
                MessageBox.Show(DataValidation.GetValidationText(84), "Validation Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion
    }
}
