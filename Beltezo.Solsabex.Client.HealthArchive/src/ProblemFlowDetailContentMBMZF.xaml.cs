/*
 * A WPF editor view derived from CommonEditor; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemFlowDetailContentMBMZF : Beltezo.Solsabex.Client.Common.CommonEditor
    {
        public ProblemFlowDetailContentMBMZF()
        {
            InitializeComponent();
        }
    }
}
