using System.Windows.Controls;

namespace AcaPreparer.Controls
{
    /// <summary>
    /// The button the state pages place beside their monthly counts ("copy values from Federal");
    /// a plain Button whose content the XAML gives.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
