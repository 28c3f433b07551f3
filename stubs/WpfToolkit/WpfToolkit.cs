// Stand-in for the WPF Toolkit (2008): namespace Microsoft.Windows.Controls and its XAML namespace,
// with the controls the client uses, as the WPF 4 controls of the same names.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }
}
