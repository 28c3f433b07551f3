/*
 * WPF code-behind for a CommonEditor view whose layout is declared in the paired XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;
using Beltezo.Client.Toolkit;
using Beltezo.Client.Common;
using Beltezo.Solsabex.Client.Common;
namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemFlowDetailContent : CommonEditor
    {
        public ProblemFlowDetailContent()
        {
            // Builds the XAML element tree, and named elements stay unset until this call returns.
            InitializeComponent();
        }
    }
}
