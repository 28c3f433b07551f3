/*
 * Code-behind for a XAML editor panel, derived from CommonEditor, whose constructor only builds
 * the markup-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// ProblemMasterContentCJTLC
    /// </summary>
    public partial class ProblemMasterContentCJTLC : CommonEditor
    {
        public ProblemMasterContentCJTLC()
        {
            InitializeComponent();
        }
    }
}
