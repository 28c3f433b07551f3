/*
 * WPF CommonEditor subclass with no logic beyond loading the content declared in its XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;
using Beltezo.Client.Common;
using Beltezo.Client.Toolkit;
namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemMasterContentCJZTC : CommonEditor
    {
        public ProblemMasterContentCJZTC()
        {
            // Run this before anything reads named elements, since those fields are assigned here.
            InitializeComponent();
        }
    }
}
