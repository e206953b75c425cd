namespace AcaPreparer.F1095C.Y2015
{
    /// <summary>
    /// Provides a dialog for editing/adding information about an "other ALE member" for Form 1095-C.
    /// </summary>
    public partial class EditOtherAleMemberWindow : EditOtherAleMemberWindowBase
    {
        /// <summary>
        /// Reuses the 2017 base dialog and passes the tax year 2015 to it, so the base class, not
        /// this file, holds the edit logic.
        /// </summary>
        public EditOtherAleMemberWindow()
            : base(2015)
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }
    }
}
