using System;
using System.Collections.ObjectModel;
using System.Windows;
using AcaSupport;
using AcaSupport.Prototypes;

namespace AcaPreparer.F1095C
{
    /// <summary>
    /// The dialog that adds one "other ALE member" or edits one, for OtherAleMembersWindowBase. The
    /// derived window's XAML binds its fields to the member (the DataContext) and wires OK and Cancel.
    /// </summary>
    public class EditOtherAleMemberWindowBase : Window
    {
        public enum EditOperation
        {
            Add,
            Edit
        }

        internal readonly int taxYear;

        public EditOtherAleMemberWindowBase(int taxYear)
        {
            this.taxYear = taxYear;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.RemoveIcon();
            this.DisableMinimizeButton();
        }

        /// <summary>
        /// Returns the added or edited member when the user accepts, null otherwise. An edit works on
        /// the member itself (so the other members' EIN check does not see it twice) and is undone on
        /// cancel. Validation is left to the list window, which validates what it gets back.
        /// </summary>
        public virtual AleMember ShowDialog(EditOperation operation, Company company, AleMember aleMember, ObservableCollection<AleMember> aleMembers)
        {
            AleMember original = null;
            if (operation == EditOperation.Add)
            {
                // The only ALE member entity class; every year's company holds these.
                aleMember = new AcaSupport.F1095C.Y2023.AleMember();
            }
            else
            {
                original = (AleMember)Activator.CreateInstance(aleMember.GetType());
                original.Clone(aleMember);
            }

            Title = string.Format("{0} Other ALE Member ({1} Form 1094-C)", operation, taxYear);
            DataContext = aleMember;

            if (base.ShowDialog() == true)
                return aleMember;

            if (original != null)
                aleMember.Clone(original);
            return null;
        }

        internal virtual void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        internal virtual void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
