/*
 * Code-behind for a CommonEditor view whose constructor only loads the content declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;
using Beltezo.Client.Common;
using Beltezo.Client.Toolkit;
namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemFlowDetailContentMBTNB : CommonEditor
    {
        public ProblemFlowDetailContentMBTNB()
        {
            // Generated from the XAML build, this parses the markup and connects named fields and
            // any event handlers declared there.
            InitializeComponent();
        }
    }
}
