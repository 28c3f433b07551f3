/*
 * Code-behind for a XAML editor panel, which ProblemMasterFreeForm hosts when a problem code
 * supplies no XAML of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// ProblemMasterContentMBGXB
    /// </summary>
    public partial class ProblemMasterContentMBGXB : CommonEditor
    {
        public ProblemMasterContentMBGXB()
        {
            InitializeComponent();
        }
    }
}
