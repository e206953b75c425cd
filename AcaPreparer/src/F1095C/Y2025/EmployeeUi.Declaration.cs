using System.Windows.Controls.Primitives;
using AcaPreparer.Y2025;


namespace AcaPreparer.F1095C.Y2025
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {

    }

}
