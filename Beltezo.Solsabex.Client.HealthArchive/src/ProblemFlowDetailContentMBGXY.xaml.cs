/*
 * A CommonEditor subclass whose only code is a constructor that builds its XAML-declared content
 * through InitializeComponent; all other behavior comes from CommonEditor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Toolkit;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 高血压
    /// </summary>
    public partial class ProblemFlowDetailContentMBGXY : CommonEditor
    {
        public ProblemFlowDetailContentMBGXY()
        {
            InitializeComponent();
        }
    }
}
