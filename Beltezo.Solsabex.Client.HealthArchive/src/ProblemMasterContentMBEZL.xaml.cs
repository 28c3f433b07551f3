/*
 * Code-behind for an editor view whose layout comes from its XAML markup, built on CommonEditor.
 */
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;

namespace Beltezo.Solsabex.Client.HealthArchive {
    /// <summary>
    /// ProblemMasterContentMBEZL.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemMasterContentMBEZL : CommonEditor {
        public ProblemMasterContentMBEZL() {
            // Loads the XAML layout; named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
