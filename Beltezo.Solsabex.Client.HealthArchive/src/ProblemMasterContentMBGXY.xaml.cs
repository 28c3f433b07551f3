/*
 * A CommonEditor subclass whose only added behaviour is loading its XAML-defined layout in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 健康问题清单交互逻辑
    /// 慢病(高血压)
    /// </summary>
    public partial class ProblemMasterContentMBGXY : CommonEditor
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ProblemMasterContentMBGXY()
        {
            InitializeComponent();
        }
    }
}
