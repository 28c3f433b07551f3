/*
 * Partial WPF class that joins the CommonEditor base with markup from its XAML file, adding no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;
using Beltezo.Client.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Toolkit;
namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemFlowDetailContentMBGXB : CommonEditor
    {
        public ProblemFlowDetailContentMBGXB()
        {
            // Any constructor code added later can use named XAML elements only after this call.
            InitializeComponent();
        }
    }
}
