/*
 * Lists a company's ALE members sorted by descending employee count, and lets the user add, edit
 * and remove them through a separately typed editor window. Callers must use ShowDialog(Company):
 * it stores the company, builds a dependency-property view model around the company's own
 * AleMembers collection, sorts it, binds the window to itself and shows it modally. Selection
 * changes recompute which buttons are enabled, and add, edit and remove rerun validation through
 * ValidationManager. A close is cancelled while any member still has a validation error.
 * aleMemberListView must be assigned before ShowDialog(Company), because building the view model
 * and sorting both read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Media;
using AcaSupport.Prototypes;
using AcaSupport;

namespace AcaPreparer.F1095C
{
    public class OtherAleMembersWindowBase : Window
    {
        /// <summary>
        /// Set only by ShowDialog(Company), then passed to the editor and to every validation call,
        /// so the other methods assume it is already set.
        /// </summary>
        internal Company company;

        #region DependencyObject ViewModel
        /// <summary>
        /// Dependency properties let bindings see changes without extra notification code.
        /// AleMembers holds the company's own collection, so adds and removes change the company's
        /// data directly.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public static readonly DependencyProperty AleMembersProperty = DependencyProperty.Register("AleMembers", typeof(ObservableCollection<AleMember>), typeof(ViewModel));
            public static readonly DependencyProperty IsAddEnabledProperty = DependencyProperty.Register("IsAddEnabled", typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty IsEditEnabledProperty = DependencyProperty.Register("IsEditEnabled", typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty IsRemoveEnabledProperty = DependencyProperty.Register("IsRemoveEnabled", typeof(bool), typeof(ViewModel));

            public ObservableCollection<AleMember> AleMembers
            {
                get { return (ObservableCollection<AleMember>)GetValue(AleMembersProperty); }
                set { SetValue(AleMembersProperty, value); }
            }

            public bool IsAddEnabled
            {
                get { return (bool)GetValue(IsAddEnabledProperty); }
                set { SetValue(IsAddEnabledProperty, value); }
            }

            public bool IsEditEnabled
            {
                get { return (bool)GetValue(IsEditEnabledProperty); }
                set { SetValue(IsEditEnabledProperty, value); }
            }

            public bool IsRemoveEnabled
            {
                get { return (bool)GetValue(IsRemoveEnabledProperty); }
                set { SetValue(IsRemoveEnabledProperty, value); }
            }

            /// <summary>
            /// A plain property rather than a dependency property, so it is read once when bindings
            /// evaluate and later reassignment is not seen.
            /// </summary>
            public ICommand EditItemCommand { get; set; }
        }

        /// <summary>
        /// Its availability follows the list selection: it can run only when exactly one item is
        /// selected, the same rule GetIsEditEnabled uses.
        /// </summary>
        public class EditItemCommand : ICommand
        {
            private readonly ListView listView;

            public event EventHandler CanExecuteChanged;

            public Action EditItemAction { get; set; }

            public bool CanExecute(object parameter)
            {
                return listView.SelectedItem != null && listView.SelectedItems.Count == 1;
            }

            public void Execute(object parameter)
            {
                if (EditItemAction != null)
                    EditItemAction();
            }

            public EditItemCommand(ListView listView, Action editItemAction)
            {
                this.listView = listView;
                this.EditItemAction = editItemAction;
                // Raising CanExecuteChanged on every selection change makes bound controls query
                // CanExecute again.
                listView.SelectionChanged += listView_SelectionChanged;
            }

            void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // Copying the handler to a local first means an unsubscribe between the null check
                // and the call cannot cause a null invocation.
                var handler = this.CanExecuteChanged;
                if (handler != null)
                    handler(sender, e);
            }
        }

        public virtual ViewModel Vm { get; set; }
        #endregion

        internal ListView aleMemberListView;
        /// <summary>
        /// Must be a type derived from EditOtherAleMemberWindowBase with a public parameterless
        /// constructor, because GetEditor creates it by reflection and then casts it.
        /// </summary>
        internal Type editOtherAleMemberWindowType;

        #region Constructor
        public OtherAleMembersWindowBase(Type editOtherAleMemberWindowType)
        {
            this.editOtherAleMemberWindowType = editOtherAleMemberWindowType;
        }
        #endregion

        #region Overridden Methods
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.RemoveIcon();
            this.DisableMinimizeButton();
        }

        /// <summary>
        /// Hides the inherited ShowDialog rather than overriding it. The attribute and exception
        /// stop calls made through this type, but a call made through a Window reference still
        /// reaches the base method.
        /// </summary>
        [Obsolete("Calling this method overload will result in an InvalidOperationException. You must use the overloaded method for ShowDialog with an AcaSupport.Prototypes.Company parameter object for this class.")]
        public new bool? ShowDialog()
        {
            throw new InvalidOperationException("Do not call ShowDialog without specifying an " + typeof(Company).FullName + " parameter object.");
        }
        #endregion

        public virtual bool? ShowDialog(Company company)
        {
            this.company = company;

            #region Setup View Model Data Binding
            // The view model is built before ReorderItems, which sorts Vm.AleMembers. The enabled
            // flags are read from whatever the list currently has selected.
            Vm = new ViewModel
            {
                AleMembers = company.AleMembers,
                IsAddEnabled = GetIsAddEnabled(),
                IsEditEnabled = GetIsEditEnabled(),
                IsRemoveEnabled = GetIsRemoveEnabled(),
                EditItemCommand = new EditItemCommand(aleMemberListView, EditSelectedItem)
            };
            #endregion

            #region Initialize Data
            ReorderItems();
            #endregion

            #region Setup Data Binding
            // Bindings resolve against this window and reach the view model through Vm. Vm raises
            // no change notification, so it is assigned before DataContext.
            this.DataContext = this;
            #endregion

            #region Setup HelpIntegration
            HelpIntegration.HookUiHelp(this, true);
            #endregion
            // The result is true only if AcceptDialog succeeded and set DialogResult.
            return base.ShowDialog();
        }

        #region Event Methods
        /// <summary>
        /// Every close request passes through here, whether it comes from the OK button or the
        /// title bar, so validation cannot be skipped.
        /// </summary>
        internal void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel the window close request if the dialog data isn't valid
            e.Cancel = !AcceptDialog();
        }

        internal virtual void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddItem();
        }

        internal virtual void EditButton_Click(object sender, RoutedEventArgs e)
        {
            EditSelectedItem();
        }

        internal virtual void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedItems();
        }

        internal virtual void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Delete combined with Ctrl, Shift or Alt is ignored.
        /// </summary>
        internal virtual void AleMemberListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Press delete key to remove selected item
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Delete)
                RemoveSelectedItems();
        }

        internal virtual void AleMemberListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Vm.IsAddEnabled = GetIsAddEnabled();
            Vm.IsEditEnabled = GetIsEditEnabled();
            Vm.IsRemoveEnabled = GetIsRemoveEnabled();
        }

        /// <summary>
        /// A tooltip appears only over a Border wrapping a TextBlock whose bound property on an
        /// Entity has a validation error. In every other case, setting Handled suppresses it. For
        /// example, a cell bound to EmpCount with an EmpCount error shows that error's HoverText,
        /// and only the first matching error is shown.
        /// </summary>
        internal virtual void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Border border = sender as Border;
            if (border == null)
            {
                e.Handled = true;
                return;
            }

            TextBlock textBlock = border.Child as TextBlock;
            BindingExpression bindingExpression = textBlock.GetBindingExpression(TextBlock.TextProperty);
            string propertyName = bindingExpression.ResolvedSourcePropertyName;
            if (string.IsNullOrEmpty(propertyName))
            {
                e.Handled = true;
                return;
            }

            Entity entity = bindingExpression.ResolvedSource as Entity;
            if (entity == null)
            {
                e.Handled = true;
                return;
            }

            List<EntityValidationError> propertyValidationErrors = entity.PropertyValidationErrors.Where(err => err.PropertyName == propertyName).ToList();
            if (propertyValidationErrors.Count == 0)
            {
                e.Handled = true;
                return;
            }

            border.ToolTip = propertyValidationErrors[0].HoverText;
        }
        #endregion

        #region Private Worker Methods
        /// <summary>
        /// Revalidates every member and then stops at the first member that has any error. It shows
        /// that member's first error, selects it and returns false, which cancels the close.
        /// </summary>
        internal virtual bool AcceptDialog()
        {
            ValidateAleMemberData();
            AleMember aleMemberWithErrors = Vm.AleMembers.FirstOrDefault(ale => ale.PropertyValidationErrors.Any());
            if (aleMemberWithErrors != null)
            {
                MessageBox.Show(string.Format("ALE member has a validation error:\r\n\r\n{0}", aleMemberWithErrors.PropertyValidationErrors[0].Description), "Validation Errors Exist", MessageBoxButton.OK, MessageBoxImage.Hand);
                aleMemberListView.SelectedItem = aleMemberWithErrors;
                return false;
            }

            this.DialogResult = true;
            return true;
        }

        /// <summary>
        /// Sorts by EmpCount in descending order, treating unparsable or missing values as 0. For
        /// example, counts "250", "abc" and "40" order as 250, 40 and then "abc". The selected
        /// object is captured first and reassigned afterwards, so the same member stays selected
        /// wherever it lands.
        /// </summary>
        internal virtual void ReorderItems()
        {
            object selectedItem = aleMemberListView.SelectedItem;
            Func<string, int> convertToInt = str => int.TryParse(str, out int value) ? value : 0;
            Vm.AleMembers.Sort((item1, item2) => convertToInt(item2.Get<string>("EmpCount", true)).CompareTo(convertToInt(item1.Get<string>("EmpCount", true))));
            aleMemberListView.SelectedItem = selectedItem;
        }

        /// <summary>
        /// The editor returns the new member, or null on cancel. The new member is validated on its
        /// own, inserted, sorted into place and selected.
        /// </summary>
        internal virtual void AddItem()
        {
            AleMember newAleMember = GetEditor().ShowDialog(EditOtherAleMemberWindowBase.EditOperation.Add, company, null, Vm.AleMembers);
            if (newAleMember != null)
            {
                ValidationManager.Instance.ValidateAleMemberData(company, newAleMember);
                Vm.AleMembers.Add(newAleMember);
                ReorderItems();
                aleMemberListView.SelectedItem = newAleMember;
            }
        }

        /// <summary>
        /// The editor receives the whole collection. A non-null result means the edit was accepted,
        /// after which every member is revalidated, not only the edited one.
        /// </summary>
        internal virtual void EditSelectedItem()
        {
            AleMember selectedAleMember = (AleMember)aleMemberListView.SelectedItem;
            if (GetEditor().ShowDialog(EditOtherAleMemberWindowBase.EditOperation.Edit, company, selectedAleMember, Vm.AleMembers) != null)
            {
                foreach (AleMember aleMember in Vm.AleMembers)
                    ValidationManager.Instance.ValidateAleMemberData(company, aleMember);

                // Refresh redraws the rows so edited values and validation state are shown before
                // the list is re-sorted.
                aleMemberListView.Items.Refresh();
                ReorderItems();
            }
        }

        internal virtual void RemoveSelectedItems()
        {
            SystemSounds.Beep.Play();
            // Anything other than Yes aborts. The count sets the plural form: 1 gives "item" and 3
            // gives "items".
            if (MessageBox.Show(string.Format("Are you sure you want to remove {0} item{1}?", aleMemberListView.SelectedItems.Count, aleMemberListView.SelectedItems.Count == 1 ? "" : "s") + "\r\nNote: This action cannot be undone.", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // The index is saved before removal because removal clears or shifts the selection.
            int savedSelectedIndex = aleMemberListView.SelectedIndex;
            // The selection is copied to a list first, because removing items changes
            // SelectedItems while it is being enumerated.
            foreach (AleMember currRemoveAleMember in aleMemberListView.SelectedItems.OfType<AleMember>().ToList())
                Vm.AleMembers.Remove(currRemoveAleMember);

            // Moves the selection to a nearby item. With five items and index 2 removed, index 2
            // now selects the item that followed it. If the last of five is removed, index 4 is at
            // least the new count of 4, so the last item is selected. With no prior selection
            // (-1), the first item is selected.
            if (aleMemberListView.Items.Count > 0)
            {
                if (aleMemberListView.Items.Count > savedSelectedIndex && savedSelectedIndex >= 0)
                    aleMemberListView.SelectedItem = aleMemberListView.Items[savedSelectedIndex];
                else if (savedSelectedIndex >= aleMemberListView.Items.Count)
                    aleMemberListView.SelectedItem = aleMemberListView.Items[aleMemberListView.Items.Count - 1];
                else
                    aleMemberListView.SelectedItem = aleMemberListView.Items[0];
            }

            // The remaining members are revalidated because removing a member can change their
            // results.
            ValidateAleMemberData();
        }

        internal virtual void ValidateAleMemberData()
        {
            foreach (AleMember currAleMember in Vm.AleMembers)
                ValidationManager.Instance.ValidateAleMemberData(company, currAleMember);
        }

        /// <summary>
        /// Remove needs at least one selected item, Edit needs exactly one, and Add is always
        /// available.
        /// </summary>
        internal virtual bool GetIsRemoveEnabled()
        {
            return aleMemberListView.SelectedItems.Count > 0;
        }

        internal virtual bool GetIsEditEnabled()
        {
            return aleMemberListView.SelectedItem != null && aleMemberListView.SelectedItems.Count == 1;
        }

        internal virtual bool GetIsAddEnabled()
        {
            return true;
        }

        /// <summary>
        /// Each call creates a new editor owned by this dialog, so the editor stays in front of it.
        /// </summary>
        internal virtual EditOtherAleMemberWindowBase GetEditor()
        {
            var editor = (EditOtherAleMemberWindowBase)Activator.CreateInstance(editOtherAleMemberWindowType);
            editor.Owner = this;
            return editor;
        }
        #endregion
    }
}
