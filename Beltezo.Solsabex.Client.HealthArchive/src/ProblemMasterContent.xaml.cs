/*
 * A WPF editor view derived from CommonEditor; its constructor only builds the controls declared
 * in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemMasterContent : Beltezo.Solsabex.Client.Common.CommonEditor
    {
        public ProblemMasterContent()
        {
            InitializeComponent();
        }
    }
}
