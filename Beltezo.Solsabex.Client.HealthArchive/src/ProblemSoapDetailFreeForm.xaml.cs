/*
 * Edits one SOAP note, meaning its subjective, objective, assessment and plan text, held in a
 * DataRow that the host passes to Init. Init stores the row and, when it is not null,
 * SetSickArchive copies the four text columns into the text boxes and fills in defaults for a row
 * that has not been saved yet. A double-click on any of the four boxes opens a larger text popup,
 * and the box takes the popup's text only when it is confirmed. SaveArchive writes the boxes back,
 * stamps creation or modification fields according to the row state, and sends the whole table to
 * the service. DeleteArchive removes the row after confirmation, so both it and SaveArchive need
 * Init to have received a non-null row first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;
using Beltezo.Client.Common;
using Beltezo.Solsabex.Client.Common;
using System.Data.Common;
using Beltezo.Client.Toolkit;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 自由格式记录SOAP
    /// </summary>
    public partial class ProblemSoapDetailFreeForm : CommonEditor, IArchiveContrl
    {
        /// <summary>
        /// Set by Init and used by SaveArchive and DeleteArchive, which dereference it without a
        /// null check.
        /// </summary>
        DataRow _drArchive;

        public ProblemSoapDetailFreeForm()
        {
            InitializeComponent();

        }

        /// <summary>
        /// 就诊者的主观资料（主诉、咨询问题和卫生服务要求等）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_describe_s_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string sTempString;

            // Empty text goes to the popup as null rather than as an empty string, and the O, A
            // and P handlers below repeat the same pattern.
            if (string.IsNullOrEmpty(txt_describe_s.Text))
            {
                sTempString = null;
            }
            else
            {
                sTempString = txt_describe_s.Text;
            }
            TextBoxPopup popupSHCounsel = new TextBoxPopup(sTempString);

            PopupControl.ShowPopup(this, "就诊者的主观资料（主诉、咨询问题和卫生服务要求等）", popupSHCounsel);
            // The box is overwritten only when GetOKFlag returns 1, so any other result leaves the
            // existing text untouched.
            if (popupSHCounsel.GetOKFlag() == 1)
            {
                txt_describe_s.Text = popupSHCounsel.GetTxtWords();

            }
        }

        /// <summary>
        /// 就诊者的客观资料（查体、实验室检查、影像检查等结果）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_describe_o_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string sTempString;

            if (string.IsNullOrEmpty(txt_describe_o.Text))
            {
                sTempString = null;
            }
            else
            {
                sTempString = txt_describe_o.Text;
            }
            TextBoxPopup popupSHCounsel = new TextBoxPopup(sTempString);

            PopupControl.ShowPopup(this, "就诊者的客观资料（查体、实验室检查、影像检查等结果）", popupSHCounsel);
            if (popupSHCounsel.GetOKFlag() == 1)
            {
                txt_describe_o.Text = popupSHCounsel.GetTxtWords();

            }
        }

        /// <summary>
        ///  评估（根据就诊者的主、客观资料作出的初步印象或疾病诊断或健康问题评估）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_describe_a_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string sTempString;

            if (string.IsNullOrEmpty(txt_describe_a.Text))
            {
                sTempString = null;
            }
            else
            {
                sTempString = txt_describe_a.Text;
            }
            TextBoxPopup popupSHCounsel = new TextBoxPopup(sTempString);

            PopupControl.ShowPopup(this, "评估（根据就诊者的主、客观资料作出的初步印象或疾病诊断或健康问题评估）", popupSHCounsel);
            if (popupSHCounsel.GetOKFlag() == 1)
            {
                txt_describe_a.Text = popupSHCounsel.GetTxtWords();

            }
        }

        /// <summary>
        /// 处置计划（在评估基础上，制定的处置计划（包括诊断计划、治疗计划、病人指导计划等）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_describe_p_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string sTempString;

            if (string.IsNullOrEmpty(txt_describe_p.Text))
            {
                sTempString = null;
            }
            else
            {
                sTempString = txt_describe_p.Text;
            }
            TextBoxPopup popupSHCounsel = new TextBoxPopup(sTempString);

            PopupControl.ShowPopup(this, "在评估基础上，制定的处置计划（包括诊断计划、治疗计划、病人指导计划等）", popupSHCounsel);
            if (popupSHCounsel.GetOKFlag() == 1)
            {
                txt_describe_p.Text = popupSHCounsel.GetTxtWords();

            }
        }
        /// <summary>
        /// Only Space and F8 open the staff picker. e.Handled is left unset, so the pressed key is
        /// still passed on to the text box.
        /// </summary>
        private void txt_archive_operator_name_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.F8)
            {

                // The picker opens with no search key, and the box changes only when a staff name
                // was selected.
                string SearchKey = null;
                DatagridSpeltPopup ps = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_STAFF_DICT", SearchKey);
                PopupControl.ShowPopup("选择人员", ps);
                if (ps._selectedItemName.IsNotNull())
                    txt_archive_operator_name.Text = ps._selectedItemName;
            }
        }

        private void txt_archive_operator_name_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string SearchKey = null;
            DatagridSpeltPopup ps = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_STAFF_DICT", SearchKey);
            PopupControl.ShowPopup("选择人员", ps);
            if (ps._selectedItemName.IsNotNull())
                txt_archive_operator_name.Text = ps._selectedItemName;
        }

        /// <summary>
        /// The text boxes are filled by column name, so the row must contain describe_s,
        /// describe_o, describe_a and describe_p.
        /// </summary>
        public void SetSickArchive(DataRow dr)
        {
            this.DataContext = dr;

            txt_describe_s.Text = dr["describe_s"].ToString();
            txt_describe_o.Text = dr["describe_o"].ToString();          
            txt_describe_a.Text = dr["describe_a"].ToString();
            txt_describe_p.Text = dr["describe_p"].ToString();

            // Only a row that has not been saved yet gets the archive time and operator defaulted
            // to now and the logged-in staff name. Rows that were loaded keep their stored values.
            if (dr.RowState == DataRowState.Added)
            {
                dr["archive_time"] = System.DateTime.Now;
                dr["archive_operator_name"] = GlobalClass.LoginStaffName;
            }
        }


        public void Init(DataRow drArchive)
        {
            _drArchive = drArchive;
            // _drArchive is assigned before the null check, so a null argument replaces any
            // earlier row and leaves the text boxes as they were.
            if (drArchive == null) return;

            SetSickArchive(drArchive);
        }

        /// <summary>
        /// The four boxes are copied back first, and then the whole table that owns the row, not
        /// only this row, goes to SaveHealthArchive under the name ProblemDetailArchive. The
        /// service's int result is returned unchanged.
        /// </summary>
        public int SaveArchive()
        {
            _drArchive["describe_s"] = txt_describe_s.Text;
            _drArchive["describe_o"] = txt_describe_o.Text;
            _drArchive["describe_a"] = txt_describe_a.Text;
            _drArchive["describe_p"] = txt_describe_p.Text;

            // A row that has not been saved yet gets a sub number and creator fields. Any other
            // state, such as Modified or Unchanged, gets the modifier fields instead.
            if (_drArchive.RowState == DataRowState.Added)
            {
                // SOAP_SUB_NO is one more than the highest sub number among the rows in the same
                // table sharing this problem_no, so the first note for a problem gets 1 and a note
                // added after a deletion never repeats a number still in use.
                _drArchive["SOAP_SUB_NO"] = _drArchive.Table.Compute("MAX(SOAP_SUB_NO)", "problem_no =" + _drArchive["problem_no"]).To<int>() + 1;
                _drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
                _drArchive["CREATE_TIME"] = DateTime.Now;
            }
            else
            {
                _drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                _drArchive["MODIFY_TIME"] = DateTime.Now;
            }

            return ServiceProxy<IServiceHygiene, int>.Create(x => x.SaveHealthArchive("ProblemDetailArchive", _drArchive.Table));
        }

        /// <summary>
        /// Returns 0 after a deletion and -1 when the user declines. The row is marked deleted
        /// before the table is passed to ArchiveOperate, so the deletion shows among the table's
        /// changes. AcceptChanges afterwards then drops the deleted row from the table.
        /// </summary>
        public int DeleteArchive()
        {
            if (Beltezo.Client.Common.Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes)
            {
                this._drArchive.Delete();
                ArchiveOperate ao = new ArchiveOperate();
                ao.DeleteArchive(this._drArchive.Table);
                this._drArchive.Table.AcceptChanges();
                return 0;
            }
            else
                return -1;
        }

        public void PrintArchive()
        {          
          
        }

       

    }


}
