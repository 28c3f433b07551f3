/*
 * Editor view whose code only loads its XAML layout in the constructor, adding nothing to the
 * CommonEditor base.
 */
using System.Windows;
using System.Windows.Controls;

using Beltezo.Solsabex.Client.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// ProblemFlowDetailContentMBEZL.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemFlowDetailContentMBEZL : CommonEditor
    {
        public ProblemFlowDetailContentMBEZL()
        {
            InitializeComponent();
        }
    }
}
