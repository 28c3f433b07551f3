/*
 * A CommonEditor-based WPF view whose constructor does nothing beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemMasterContentCJJSC : Beltezo.Solsabex.Client.Common.CommonEditor
    {
        public ProblemMasterContentCJJSC()
        {
            InitializeComponent();
        }
    }
}
