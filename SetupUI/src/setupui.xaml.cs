using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SetupUI
{
    /// <summary>
    /// Interaction logic for setupui.xaml
    /// </summary>
    public partial class SetupUICtl : UserControl
    {
    }
}
