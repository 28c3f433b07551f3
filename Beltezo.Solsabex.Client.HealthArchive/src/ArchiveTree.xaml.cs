/*
 * Builds a WPF tree of a patient's health records from a DataSet whose tables are looked up by
 * name, and reports which node the user picks. Init rebuilds the category items and adds one child
 * node per data row. Every node's Tag has the form table name, semicolon, filter text such as
 * "medical_no=5", and the filter is empty on category and group nodes. Only the part of treePara
 * before the first semicolon is used to choose visible categories, and an empty treePara shows
 * them all. treeView_SelectedItemChanged splits the selected Tag and passes the parts to
 * OnSelectedChanged subscribers, while the four-argument Init selects a node with that handler
 * detached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;
using System.Data;
using Beltezo.Common;
using Beltezo.Client.Toolkit;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ArchiveTree : UserControl
    {
        public ArchiveTree()
        {
            this.InitializeComponent();
            // Expands the tree once the control has loaded. Init makes the same helper call again
            // after each rebuild.
            this.Loaded += new RoutedEventHandler(ArchiveTree_Loaded);
        }
  
        private void ArchiveTree_Loaded(object sender, RoutedEventArgs e)
        {
            TreeViewHelper.ExpandAll(treeView);
        }

        /// <summary>
        /// Does a full rebuild with no isNew selection. An empty treePara splits into one empty
        /// element, which matches no table name, so every category takes its treePara ==
        /// string.Empty branch and is shown.
        /// </summary>
        public void Init(DataSet ds)
        {
            Init(ds,false,"");
        }

        /// <summary>
        /// ds must hold every table named below, because each one is indexed by name and its Rows
        /// are read directly. treePara must be non-null for the Split. treeNodePara[0] decides
        /// which categories are visible, and the whole treePara is also compared with problem node
        /// Tags. For example, "zydisp.all_recipe_view;RECIPE_NO=9" keeps the base and recipe
        /// categories and hides the other categories toggled here.
        /// </summary>
        public void Init(DataSet ds, bool isNew, string treePara)
        {
            string[] treeNodePara = treePara.Split(';');
            // The whole tree depends on the base archive table. When it has no rows, the final
            // else branch hides the other categories and builds none of them.
            if (ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0)
            {
                #region 基本档案
                // A single base record is shown on the category node itself, whose Tag carries
                // that row's sick_id. With several records, the category Tag gets an empty filter
                // and each record becomes a child.
                if (ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count == 1)
                {
                    tviBaseArchive.Items.Clear();
                    tviBaseArchive.Tag = "zyhygiene.hygiene_sick_archive_record" + ";" + "sick_id=" + ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows[0]["SICK_ID"].ToString();
                    tviBaseArchive.Header = "基本档案";
                    if (treeNodePara[0] == "zyhygiene.hygiene_sick_archive_record")
                    {
                        tviBaseArchive.IsSelected = true;
                    }
                    if (treePara == string.Empty && !isNew) //第一次进来时 SelectNo 可能为空 则默认基本档案为选择项
                    {
                        tviBaseArchive.IsSelected = true;
                    }
                }
                else
                {
                    tviBaseArchive.Tag = "zyhygiene.hygiene_sick_archive_record" + ";" + "";
                    // For example, three rows give the header 基本档案(3份) and three children labelled
                    // by create_time.
                    tviBaseArchive.Header = "基本档案" + "(" + ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count + "份)";
                    tviBaseArchive.Items.Clear();
                    for (int i = 0; i < ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count; i++)
                    {
                        TreeViewItem tvi = new TreeViewItem();
                        // GetDateTimeFormats('g') returns the current culture's short-date,
                        // short-time strings, and [0] takes the first one. Every dated leaf below
                        // is labelled the same way.
                        tvi.Header = ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows[i]["create_time"].To<DateTime>().GetDateTimeFormats('g')[0];
                        tvi.Tag = "zyhygiene.hygiene_sick_archive_record" + ";" + "sick_id=" + ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows[i]["sick_id"].ToString();
                        // The first record child is selected regardless of treePara and isNew. A
                        // later IsSelected assignment in Init can replace it, because a TreeView
                        // keeps only one selected item.
                        if (i == 0)
                        {
                            tvi.IsSelected = true;
                        }
                        tviBaseArchive.Items.Add(tvi);
                    }

                }
                #endregion

                #region 体检档案
                // Each category from here on follows the same rule: it is visible when treePara
                // names its table or is empty, and Hidden otherwise. Hidden keeps the item's
                // layout space, unlike Collapsed.
                if (treeNodePara[0] == "zyhygiene.hygiene_sick_medical_record" || treePara == string.Empty)
                {
                    tviMedicalArchive.Tag = "zyhygiene.hygiene_sick_medical_record" + ";" + "";
                    if (ds.Tables["zyhygiene.hygiene_sick_medical_record"].Rows.Count > 0)
                    {
                        tviMedicalArchive.Header = "体检档案" + "(" + ds.Tables["zyhygiene.hygiene_sick_medical_record"].Rows.Count + "份)";
                    }
                    else
                    {
                        tviMedicalArchive.Header = "体检档案";
                    }
                    tviMedicalArchive.Visibility = Visibility.Visible;
                    // With isNew, each visible category is selected in turn, and a later
                    // assignment replaces an earlier one. So with an empty treePara the assessment
                    // category, the last one set, ends up selected. With a named table, only that
                    // category is visible and selected.
                    if (isNew) {
                        tviMedicalArchive.IsSelected = true;
                    }

                    tviMedicalArchive.Items.Clear();
                    if (ds.Tables["zyhygiene.hygiene_sick_medical_record"].Rows.Count > 0)
                    {
                        DataTable dt = ds.Tables["zyhygiene.hygiene_sick_medical_record"];
                        tviMedicalArchive.Items.Clear();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = dt.Rows[i]["MEDICAL_TIME"].To<DateTime>().GetDateTimeFormats('g')[0];
                            tvi.Tag = "zyhygiene.hygiene_sick_medical_record" + ";" + "medical_no=" + dt.Rows[i]["medical_no"].ToString();
                            tviMedicalArchive.Items.Add(tvi);
                        }
                    }
                }
                else
                {
                    // On this path the existing children stay in place and only the visibility
                    // changes; the same holds for the other Hidden branches.
                    tviMedicalArchive.Visibility = Visibility.Hidden;
                }
                #endregion

                #region 健康问题档案
                DataTable dtProblem = ds.Tables["zyhygiene.hygiene_problem_master"];
                tviProblemArchive.Tag = "zyhygiene.hygiene_problem_master" + ";" + "";
                // The problem count header is set before the visibility test, so it is refreshed
                // even when the category ends up hidden.
                if (ds.Tables["zyhygiene.hygiene_problem_master"].Rows.Count > 0)
                {
                    tviProblemArchive.Header = "健康问题档案" + "(" + ds.Tables["zyhygiene.hygiene_problem_master"].Rows.Count + "份)";
                }
                else
                {
                    tviProblemArchive.Header = "健康问题档案";
                }

                if (treeNodePara[0] == "zyhygiene.hygiene_problem_master" || treePara == string.Empty)
                {
                    tviProblemArchive.Visibility = Visibility.Visible;
                    if (isNew)
                    {
                        tviProblemArchive.IsSelected = true;
                    }

                    tviProblemArchive.Items.Clear();
                    for (int i = 0; i < dtProblem.Rows.Count; i++)
                    {
                        string problemNo = dtProblem.Rows[i]["problem_no"].ToString();
                        TreeViewItem tvi = new TreeViewItem();
                        tvi.Header = dtProblem.Rows[i]["problem_code_name"].ToString();
                        tvi.Tag = "zyhygiene.hygiene_problem_master" + ";" + "problem_no=" + problemNo;
                        // A problem node is selected only when treePara equals its whole Tag, for
                        // example "zyhygiene.hygiene_problem_master;problem_no=12".
                        if (tvi.Tag.ToString() == treePara)
                        {
                            tvi.IsSelected = true;
                        }
                        #region 问题过程类节点
                        //SOAP
                        TreeViewItem tviSoap = new TreeViewItem();
                        // Every problem gets a SOAP child and a 病情流程 child, even when they end up
                        // with no entries.
                        tviSoap.Header = "SOAP";
                        tviSoap.Tag = "zyhygiene.hygiene_problem_soap_detail" + ";" + "";
                        if (ds.Tables["zyhygiene.hygiene_problem_soap_detail"].Rows.Count > 0)
                        {
                            // Rows are matched with a DataTable.Select filter built from the
                            // problem number text. For problemNo 12 the filter is "problem_no =
                            // 12", and each leaf Tag becomes
                            // "zyhygiene.hygiene_problem_soap_detail;problem_no=12 and
                            // soap_sub_no=" followed by that row's SOAP_SUB_NO.
                            DataRow[] dra = ds.Tables["zyhygiene.hygiene_problem_soap_detail"].Select("problem_no = " + problemNo);
                            for (int j = 0; j < dra.Length; j++)
                            {
                                TreeViewItem tvi2 = new TreeViewItem();
                                tvi2.Header = dra[j]["ARCHIVE_TIME"].To<DateTime>().GetDateTimeFormats('g')[0];
                                tvi2.Tag = "zyhygiene.hygiene_problem_soap_detail" + ";"
                                            + "problem_no=" + problemNo + " and soap_sub_no="
                                            + dra[j]["SOAP_SUB_NO"];
                                tviSoap.Items.Add(tvi2);
                            }
                        }
                        tvi.Items.Add(tviSoap);

                        //病情流程
                        TreeViewItem tviFlow = new TreeViewItem();
                        tviFlow.Header = "病情流程";
                        // Appending the char ';' gives the same text as the string form used
                        // elsewhere, so this Tag still splits into the table name and an empty
                        // filter.
                        tviFlow.Tag = "zyhygiene.hygiene_problem_flow_detail" + ';';
                        if (ds.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows.Count > 0)
                        {
                            // This uses the same per-problem filter as SOAP. Each leaf filter
                            // joins problem_no and FLOW_SUB_NO with "and".
                            DataRow[] dra = ds.Tables["zyhygiene.hygiene_problem_flow_detail"].Select("problem_no = " + problemNo);
                            for (int j = 0; j < dra.Length; j++)
                            {
                                TreeViewItem tvi2 = new TreeViewItem();
                                tvi2.Header = dra[j]["ARCHIVE_TIME"].To<DateTime>().GetDateTimeFormats('g')[0];
                                tvi2.Tag = "zyhygiene.hygiene_problem_flow_detail" + ";"
                                            + "problem_no=" + problemNo + " and flow_sub_no="
                                            + dra[j]["FLOW_SUB_NO"];
                                tviFlow.Items.Add(tvi2);
                            }
                        }
                        tvi.Items.Add(tviFlow);
                        #endregion

                        tviProblemArchive.Items.Add(tvi);
                    }
                }
                else
                {
                    tviProblemArchive.Visibility = Visibility.Hidden;
                }
                #endregion

                #region 慢病随访档案
                // The follow-up Tag is set before the visibility test, so it holds an empty filter
                // whether or not the category is shown.
                tviFollowUpArchive.Tag = "zyhygiene.hygiene_sick_followup_record" + ";" + "";
                if (treeNodePara[0] == "zyhygiene.hygiene_sick_followup_record" || treePara == string.Empty)
                {
                    tviFollowUpArchive.Visibility = Visibility.Visible;
                    if (isNew)
                    {
                        tviFollowUpArchive.IsSelected = true;
                    }
                    tviFollowUpArchive.Items.Clear();
                    if (ds.Tables["zyhygiene.hygiene_sick_followup_record"].Rows.Count > 0)
                    {
                        tviFollowUpArchive.Header = "慢病随访档案" + "(" + ds.Tables["zyhygiene.hygiene_sick_followup_record"].Rows.Count + "份)";
                        var query = ds.Tables["zyhygiene.hygiene_sick_followup_record"].AsDataView();
                        string[] arrFollowupClass = { "followup_class", "followup_class_name" };
                        // ToTable(true, ...) keeps the distinct followup_class/followup_class_name
                        // pairs, giving one group node per pair. Rows with classes 1, 1 and 2 give
                        // two groups holding two and one leaves. The columns are then read in
                        // upper case, which DataTable accepts by falling back to case-insensitive
                        // name matching.
                        DataTable dt = query.ToTable(true, arrFollowupClass);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = dt.Rows[i]["FOLLOWUP_CLASS_NAME"].ToString();
                            // A group node carries an empty filter like a category, so selecting
                            // it reports only the table name.
                            tvi.Tag = "zyhygiene.hygiene_sick_followup_record" + ";" + "";
                            // This gathers the leaves of the current class with a filter such as
                            // "followup_class = 1".
                            DataRow[] dra = ds.Tables["zyhygiene.hygiene_sick_followup_record"].Select("followup_class = " + dt.Rows[i]["FOLLOWUP_CLASS"].ToString());
                            for (int j = 0; j < dra.Length; j++)
                            {
                                TreeViewItem tvi2 = new TreeViewItem();
                                tvi2.Header = dra[j]["FOLLOWUP_TIME"].To<DateTime>().GetDateTimeFormats('g')[0];
                                tvi2.Tag = "zyhygiene.hygiene_sick_followup_record" + ";" + "followup_no=" + dra[j]["FOLLOWUP_NO"].ToString();
                                tvi.Items.Add(tvi2);
                            }
                            tviFollowUpArchive.Items.Add(tvi);
                        }
                    }
                    else
                    {
                        tviFollowUpArchive.Header = "慢病随访档案";
                    }
                }
                else
                {
                    tviFollowUpArchive.Visibility = Visibility.Hidden;
                }
                #endregion

                #region 精神病档案
                tviMentalArchive.Tag = "zyhygiene.hygiene_sick_mental_record" + ";" + "";
                // The mental follow-up node gets its Tag and loses its children before the
                // visibility test, so on the hidden path it is left empty. Init never changes its
                // Visibility.
                tviMentalArchiveFollowUp.Tag = "zyhygiene.hygiene_mental_followup_record" + ";" + "";
                tviMentalArchiveFollowUp.Items.Clear();

                if (treeNodePara[0] == "zyhygiene.hygiene_sick_mental_record" || treePara == string.Empty)
                {
                    if (ds.Tables["zyhygiene.hygiene_sick_mental_record"].Rows.Count > 0)
                    {
                        // Only the first mental record's sick_id goes into the Tag, even when the
                        // header counts several rows.
                        tviMentalArchive.Tag = "zyhygiene.hygiene_sick_mental_record" + ";" + "sick_id=" + ds.Tables["zyhygiene.hygiene_sick_mental_record"].Rows[0]["SICK_ID"].ToString();
                        tviMentalArchive.Header = "精神病补充档案" + "(" + ds.Tables["zyhygiene.hygiene_sick_mental_record"].Rows.Count + "份)";
                    }
                    else
                    {
                        tviMentalArchive.Header = "精神病补充档案";
                    }
                    tviMentalArchive.Visibility = Visibility.Visible;
                    if (isNew)
                    {
                        tviMentalArchive.IsSelected = true;
                    }
                    if (ds.Tables["zyhygiene.hygiene_mental_followup_record"].Rows.Count > 0)
                    {
                        tviMentalArchiveFollowUp.Header = "精神病随访档案" + "(" + ds.Tables["zyhygiene.hygiene_mental_followup_record"].Rows.Count + "份)";
                        DataTable dtSickMental = ds.Tables["zyhygiene.hygiene_mental_followup_record"]; 
                        for (int m = 0; m < dtSickMental.Rows.Count; m++)
                        {
                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = dtSickMental.Rows[m]["FOLLOWUP_TIME"].To<DateTime>().GetDateTimeFormats('g')[0];
                            tvi.Tag = "zyhygiene.hygiene_mental_followup_record" + ";" + "followup_no=" + dtSickMental.Rows[m]["FOLLOWUP_NO"].ToString() + "";
                            tviMentalArchiveFollowUp.Items.Add(tvi);
                        }
                    }
                    else
                    {
                        tviMentalArchiveFollowUp.Header = "精神病随访档案";
                    }

                }
                else
                {
                    // Only the supplementary mental category is hidden here; the follow-up node
                    // keeps its visibility.
                    tviMentalArchive.Visibility = Visibility.Hidden;
                }
                #endregion

                #region 医嘱档案
                if (treeNodePara[0] == "zydisp.all_recipe_view" || treePara == string.Empty)
                {
                    // The recipe children are cleared before rebuilding, so repeated Init calls do
                    // not duplicate them.
                    tviDoctorArchive.Items.Clear();
                    tviDoctorArchive.Tag = "zydisp.all_recipe_view" + ";" + "";
                    if (ds.Tables["zydisp.all_recipe_view"].Rows.Count > 0)
                    {
                        tviDoctorArchive.Header = "医嘱档案" + "(" + ds.Tables["zydisp.all_recipe_view"].Rows.Count + "份)";
                    }
                    else
                    {
                        tviDoctorArchive.Header = "医嘱档案";
                    }
                    tviDoctorArchive.Visibility = Visibility.Visible;
                    if (isNew)
                    {
                        tviDoctorArchive.IsSelected = true;
                    }

                    if (ds.Tables["zydisp.all_recipe_view"].Rows.Count > 0)
                    {
                        DataTable dt = ds.Tables["zydisp.all_recipe_view"];
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = dt.Rows[i]["APPLY_TIME"].To<DateTime>().GetDateTimeFormats('g')[0];
                            // The recipe filter key is written as RECIPE_NO, and subscribers
                            // receive that text unchanged in the second Tag part.
                            tvi.Tag = "zydisp.all_recipe_view" + ";" + "RECIPE_NO=" + dt.Rows[i]["RECIPE_NO"].ToString();
                            tviDoctorArchive.Items.Add(tvi);
                        }
                    }
                    
                }
                else
                {
                    tviDoctorArchive.Visibility = Visibility.Hidden;
                }
                #endregion

                #region 老年人生活自理评估档案
                // Only this category compares the table name case-insensitively, by upper-casing
                // treeNodePara[0]. The other categories need the exact lower-case text.
                if (treeNodePara[0].ToUpper() == "ZYHYGIENE.HYGIENE_SICK_ASSESS_RECORD" || treePara == string.Empty)
                {
                    tviAssessArchive.Tag = "zyhygiene.hygiene_sick_assess_record" + ";" + "";
                    if (ds.Tables["zyhygiene.hygiene_sick_assess_record"].Rows.Count > 0)
                    {
                        tviAssessArchive.Header = "老年人生活自理评估" + "(" + ds.Tables["zyhygiene.hygiene_sick_assess_record"].Rows.Count + "份)";
                    }
                    else
                    {
                        tviAssessArchive.Header = "老年人生活自理评估";
                    }
                    tviAssessArchive.Visibility = Visibility.Visible;
                    if (isNew)
                    {
                        tviAssessArchive.IsSelected = true;
                    }

                    tviAssessArchive.Items.Clear();
                    if (ds.Tables["zyhygiene.hygiene_sick_assess_record"].Rows.Count > 0)
                    {
                        DataTable dt = ds.Tables["zyhygiene.hygiene_sick_assess_record"];
                        tviAssessArchive.Items.Clear();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = dt.Rows[i]["assess_time"].To<DateTime>().GetDateTimeFormats('g')[0];
                            tvi.Tag = "zyhygiene.hygiene_sick_assess_record" + ";" + "assess_no=" + dt.Rows[i]["assess_no"].ToString();
                            tviAssessArchive.Items.Add(tvi);
                        }
                    }
                }
                else
                {
                    tviAssessArchive.Visibility = Visibility.Hidden;
                }
                #endregion
            }
            else
            {
                // Without base records, the base category is selected with an empty filter and the
                // other categories are hidden. Their old children are not cleared.
                tviBaseArchive.Tag = "zyhygiene.hygiene_sick_archive_record" + ";" + "";
                tviBaseArchive.IsSelected = true;
                tviMedicalArchive.Visibility = Visibility.Hidden;
                tviProblemArchive.Visibility = Visibility.Hidden;
                tviFollowUpArchive.Visibility = Visibility.Hidden;
                tviMentalArchive.Visibility = Visibility.Hidden;
                tviDoctorArchive.Visibility = Visibility.Hidden;
                tviAssessArchive.Visibility = Visibility.Hidden;
            }
            // The Loaded handler does not run again for later Init calls, so the rebuilt nodes go
            // through TreeViewHelper.ExpandAll here.
            TreeViewHelper.ExpandAll(treeView);
        }

        /// <summary>
        /// Rebuilds as the three-argument form does, then selects the node described by indexPara.
        /// The handler is removed around SetTreeNodeSelected so that this selection raises no
        /// OnSelectedChanged. Selections made during the rebuild happen before the removal. Adding
        /// the handler back afterwards leaves it subscribed.
        /// </summary>
        public void Init(DataSet ds, bool isNew, string treePara, string indexPara)
        {
            Init(ds, isNew, treePara);
            treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            SetTreeNodeSelected(indexPara);
            treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
        }

        /// <summary>
        /// Maps indexPara's table name to a category and selects a matching leaf, a fallback node
        /// or the category; an empty indexPara selects nothing. isChild is true for any two-part
        /// value, including a category Tag such as "zyhygiene.hygiene_sick_medical_record;". That
        /// Tag matches no leaf, so the fallback is taken.
        /// </summary>
        private void SetTreeNodeSelected(string indexPara)
        {
            if (indexPara.Length > 0)
            {
                string[] treeNodePara = indexPara.Split(';');
                bool isChild = treeNodePara.Length == 2;
                if (treeNodePara[0] == "zyhygiene.hygiene_sick_archive_record")
                {
                    tviBaseArchive.IsSelected = true;
                }
                else if (treeNodePara[0] == "zyhygiene.hygiene_sick_medical_record")
                {
                    if (tviMedicalArchive.Items == null || tviMedicalArchive.Items.Count == 0)
                    {
                        tviMedicalArchive.IsSelected = true;
                    }
                    else
                    {
                        // SetTreeIndex selects a leaf whose Tag equals indexPara. When none
                        // matches, the first record child is selected.
                        if (isChild && SetTreeIndex(tviMedicalArchive, indexPara))
                        {
                        }
                        else //第一个
                        {
                            (tviMedicalArchive.Items[0] as TreeViewItem).IsSelected = true;
                        }
                    }
                }
                else if (treeNodePara[0] == "zyhygiene.hygiene_problem_master")
                {
                    if (tviProblemArchive.Items == null || tviProblemArchive.Items.Count == 0)
                    {
                        tviProblemArchive.IsSelected = true;
                    }
                    else
                    {
                        // For problems the fallback is the category node, not a child.
                        if (isChild && SetTreeIndex(tviProblemArchive, indexPara))
                        {
                        }
                        else
                        {
                            tviProblemArchive.IsSelected = true;
                        }
                    }
                }
                else if (treeNodePara[0] == "zyhygiene.hygiene_sick_followup_record")
                {
                    if (tviFollowUpArchive.Items == null || tviFollowUpArchive.Items.Count == 0)
                    {
                        tviFollowUpArchive.IsSelected = true;
                    }
                    else
                    {
                        // For follow-ups the fallback is the last class group node.
                        if (isChild && SetTreeIndex(tviFollowUpArchive, indexPara))
                        {
                        }
                        else
                        {
                            if (tviFollowUpArchive.Items.Count > 0)
                            {
                                (tviFollowUpArchive.Items[tviFollowUpArchive.Items.Count - 1] as TreeViewItem).IsSelected = true;
                            }                            
                        }
                    }
                }
                else if (treeNodePara[0] == "zyhygiene.hygiene_mental_followup_record")
                {
                    // This table name is resolved against tviMentalArchive's children, and the
                    // category node is the fallback.
                    if (tviMentalArchive.Items == null || tviMentalArchive.Items.Count == 0)
                    {
                        tviMentalArchive.IsSelected = true;
                    }
                    else
                    {
                        if (isChild && SetTreeIndex(tviMentalArchive, indexPara))
                        {
                        }
                        else
                        {
                            tviMentalArchive.IsSelected = true;
                        }
                    }
                }
                else if (treeNodePara[0] == "zydisp.all_recipe_view")
                {
                    // Recipes and assessments only get a selection when their category has no
                    // children. When children exist, nothing is selected here.
                    if (tviDoctorArchive.Items == null || tviDoctorArchive.Items.Count == 0)
                    {
                        tviDoctorArchive.IsSelected = true;
                    }
                }
                else if (treeNodePara[0] == "zyhygiene.hygiene_sick_assess_record")
                {
                    if (tviAssessArchive.Items == null || tviAssessArchive.Items.Count == 0)
                    {
                        tviAssessArchive.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that compares only childless nodes' Tags with the whole indexPara and
        /// selects the first equal one. A node with children is searched but never matched itself.
        /// For "zyhygiene.hygiene_sick_followup_record;followup_no=8", the class groups are
        /// descended and the leaf with that Tag is selected, and true returns up the recursion.
        /// </summary>
        private bool SetTreeIndex(TreeViewItem tvi, string indexPara)
        {  
            if (tvi.Items == null || tvi.Items.Count == 0)
            {
                if ((tvi.Tag.To<string>()) == indexPara)
                {
                    tvi.IsSelected = true;
                    return true;
                }
            }
            else
            {
                for (int i = 0; i < tvi.Items.Count; i++)
                {
                    if (SetTreeIndex(tvi.Items[i] as TreeViewItem, indexPara))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits the selected node's Tag at ';' and passes both parts to subscribers. For
        /// "zydisp.all_recipe_view;RECIPE_NO=5", TableName[0] is the view name and TableName[1] is
        /// "RECIPE_NO=5". Category nodes give an empty second element. No event is raised while
        /// nobody is subscribed.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tviSelect = treeView.SelectedItem as TreeViewItem;
            string[] strTag = tviSelect.Tag.ToString().Split(';');
            if (fn != null)
            {
                TreeSelectedArgs ts = new TreeSelectedArgs();
                ts.TableName = strTag;
                fn(this, ts);
            }
        }

        #region 添加一个树节点改变事件
        /// <summary>
        /// Backing delegate for OnSelectedChanged. The explicit add and remove accessors combine
        /// handlers into it, and it stays null until the first subscription.
        /// </summary>
        private ChangedEventHandler fn;
        public event ChangedEventHandler OnSelectedChanged
        {
            add { fn += value; }
            remove { fn -= value; }
        }

        /// <summary>
        /// TableName carries the whole split Tag, not only the table name.
        /// </summary>
        public class TreeSelectedArgs : EventArgs
        {
            public string[] TableName;
        }
        public delegate void ChangedEventHandler(object sender, TreeSelectedArgs e);
        #endregion
    }
}
