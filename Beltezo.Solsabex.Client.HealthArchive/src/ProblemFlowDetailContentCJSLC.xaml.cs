/*
 * Code-behind for the problem-flow detail editor; it only builds its XAML-defined content through
 * InitializeComponent and otherwise inherits CommonEditor's behavior.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Toolkit;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// ProblemFlowDetailContentCJSLC.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemFlowDetailContentCJSLC : CommonEditor
    {
        public ProblemFlowDetailContentCJSLC()
        {
            InitializeComponent();
        }     
    }
}
