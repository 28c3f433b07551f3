/*
 * A CommonEditor-based WPF view; the constructor only creates the controls described by its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemMasterContentCJSLC : Beltezo.Solsabex.Client.Common.CommonEditor
    {
        public ProblemMasterContentCJSLC()
        {
            InitializeComponent();
        }
    }
}
