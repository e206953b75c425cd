using System.Windows.Controls;

namespace AcaPreparer.F1095C.Y2015
{
    /// <summary>
    /// Provides a dialog for viewing/editing all of the "other ALE members" for Form 1095-C.
    /// </summary>
    public partial class OtherAleMembersWindow : OtherAleMembersWindowBase
    {
        public OtherAleMembersWindow()
            : base(typeof(EditOtherAleMemberWindow))
        {
            InitializeComponent();
            // Hands the XAML list view to the base class field before any use, since the base
            // holds the list logic but cannot see the generated name.
            aleMemberListView = this.AleMemberListView;
            SetWindowIcon.Run(this);
        }
    }
}
