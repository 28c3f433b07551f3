/*
 * Code-behind for an editor control derived from CommonEditor; it adds nothing beyond its
 * constructor.
 */
#pragma warning disable 1591

namespace Beltezo.Solsabex.Client.HealthArchive {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using Beltezo.Client.Toolkit;
    using Beltezo.Common;
    using Beltezo.Solsabex.Client.Common;
    using Beltezo.Solsabex.Contract;
    using Beltezo.Client.Common;
    
    
    /// <summary>
    /// ProblemFlowDetailContentMBNXG.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemFlowDetailContentMBNXG : Beltezo.Solsabex.Client.Common.CommonEditor, System.Windows.Markup.IComponentConnector {
        
        public ProblemFlowDetailContentMBNXG() {
            // Builds the visual tree declared in the XAML; all other behaviour comes from
            // CommonEditor and that markup.
            this.InitializeComponent();
        }
    }
}

#pragma warning restore 1591
