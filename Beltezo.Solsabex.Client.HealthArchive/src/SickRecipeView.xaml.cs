using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Beltezo.Client.Proxy;
using Beltezo.Common;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// SickRecipeView.xaml 的交互逻辑
    /// </summary>
    public partial class SickRecipeView : UserControl, IArchiveContrl
    {
        private DataRow _drArchive;

        public SickRecipeView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="drArchive"></param>
        public void Init(DataRow drArchive)
        {
            this._drArchive = drArchive;

            // A null row clears the grid, so no earlier prescription stays listed.
            if (null == drArchive)
            {
                this.dgRecipeQueryInfo.ItemsSource = null;
                return;
            }
            // RECIPE_NO is read as a double to fit the recipe-number parameter.
            this.SetSickArchive(drArchive["RECIPE_NO"].To<double>());
        }

        /// <summary>
        /// 保存档案
        /// </summary>
        public int SaveArchive()
        {
            return 0;
        }

        public int DeleteArchive()
        {
            return 0;
        }

        /// <summary>
        /// 打印档案
        /// </summary>
        public void PrintArchive()
        {
        }

        /// <summary>
        /// 加载处方明细
        /// </summary>
        /// <param name="recipeNo">处方号</param>
        private void SetSickArchive(double recipeNo)
        {
            DataSet dataSet;
            string outputXml = string.Empty;
            // The grid is cleared first, so a failed lookup leaves it empty rather than showing the
            // previous record's prescription.
            this.dgRecipeQueryInfo.ItemsSource = null;
            dataSet = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetRecipeDetailByMasterNo(recipeNo, ref outputXml));

            // The service reports status through outputXml; when it is empty, the grid stays
            // empty.
            if (outputXml.Length == 0) { return; }
            MyXMLEdit xmlDocument = new MyXMLEdit();
            xmlDocument.SetXMLDoc(outputXml);
            // Only a literal "false" stops binding; any other value still binds.
            if (xmlDocument.GetXmlNodeValue("root/success") == "false") { return; }
            // Only the first table is shown; its column names must match the XAML bindings.
            this.dgRecipeQueryInfo.ItemsSource = dataSet.Tables[0].DefaultView;
        }

    }
}
