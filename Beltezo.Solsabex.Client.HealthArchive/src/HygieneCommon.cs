/*
 * Moves an entry form's data between its WPF controls and an XML document, and also binds
 * dictionary lists, clears the form and applies default values. The save, dictionary, clearing and
 * default passes walk down from the UserControl's content through nested UserControls and
 * ScrollViewers to the first Grid. They then visit that Grid's direct controls, the Grids inside
 * its Expanders, its DockPanels' direct children and its nested Grids. Controls opt in through an
 * XML string in their Tag, which the save, dictionary, default and state-change code read. The
 * shared xmlDoc holds the document being loaded or built, and mainGrid and selectNode carry
 * results between the recursive helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;
using System.Data;
using Beltezo.Client.Common;
using Beltezo.Client.Toolkit;
using System.Windows;
using System.Xml;
using System.Collections;
using Microsoft.Windows.Controls;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// State lives in instance fields that the public calls overwrite, so successive calls on one
    /// instance share xmlDoc, mainGrid and the focus flag.
    /// </summary>
    public class HygieneCommon
    {
        /// <summary>
        /// The outermost Grid found by GetPageFirstContainer; every container walk starts from it.
        /// It is not cleared between calls.
        /// </summary>
        private Grid mainGrid = null;
        /// <summary>
        /// Result slot for the recursive SelectNode search. The recursion reports a match only by
        /// writing here, so SetXMLValue sets it to null before each search.
        /// </summary>
        private XmlNode selectNode = null;
        /// <summary>
        /// Set to false at the start of each state change, so the first control that change enables
        /// or shows takes keyboard focus and later ones do not.
        /// </summary>
        private bool isSetFocus = false;

        #region 健康档案录入通用操作

        #region 获得健康档案录入内容
        /// <summary>
        /// Shared by loading and saving: SetControlXMLData parses the incoming text into it, and
        /// GetControlXMLData resets it to an empty root that SetXMLValue then fills.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();

        //获得最外层Grid容器
        private void GetPageFirstContainer(object corl)
        {
            //如果进入Page则退出
            if (corl is System.Windows.Controls.Page)
            {
                return;
            }

            // Descends through UserControl and ScrollViewer content until it reaches a Grid. Any
            // other content type, such as a StackPanel, ends the descent without setting anything,
            // and the empty catch hides any failure.
            try
            {
                if (corl is UserControl)
                {
                    GetPageFirstContainer((corl as UserControl).Content);
                }
                if (corl is Grid)
                {
                    // The Grid is stored and not searched further. If no Grid is reached, mainGrid
                    // keeps whatever an earlier call stored, or null on the first call.
                    this.mainGrid = corl as Grid;
                }
                if (corl is ScrollViewer)
                {
                    GetPageFirstContainer((corl as ScrollViewer).Content);
                }
            }
            catch
            {
            }
        }

        //设置控件的值
        public void SetControlXMLData(UserControl userControl, string strXMLData)
        {
            // Loading goes by element name rather than by walking the containers: each XML element
            // is matched to a control through FindName.
            try
            {
                // An exception anywhere in the parse or while setting a control, such as a
                // non-numeric ComboBox index or an unparsable date, stops the rest of the load and
                // is shown in a message box. Controls set before it keep their new values.
                xmlDoc.LoadXml(strXMLData);
                // The document element must be named root in lower case; otherwise
                // SelectSingleNode returns null, and the exception that follows is reported by the
                // catch below.
                SetControlValue(userControl, xmlDoc.SelectSingleNode("root"));
            }
            catch (Exception ce)
            {
                MessageBox.Show(ce.Message, "加载值时出错！", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //设置控件值
        private void SetControlValue(UserControl userControl, XmlNode node)
        {
            // An element whose first child is an element is a group, and its children are visited
            // recursively; otherwise it is a leaf and its text is applied. Example:
            // <root><SMOKE><chkDaily value="1"/></SMOKE></root> visits SMOKE as a group, then
            // passes "1" to the control named chkDaily.
            if (node.ChildNodes.Count > 0 && node.ChildNodes[0].Name != "#text")
            {
                // A group carrying any attribute also passes "1" to the control named like the
                // element, so a ticked box that has other elements nested under it is ticked too.
                if (node.Attributes.Count > 0)
                {
                    SetControlValue(userControl.FindName(node.Name), "1");
                }

                foreach (XmlNode cNode in node.ChildNodes)
                {
                    SetControlValue(userControl, cNode);
                }
            }
            else
            {
                // A leaf without attributes supplies its text, and an empty element gives an empty
                // string. Any attribute turns the value into "1", whatever it holds, which is how
                // boxes saved with a value attribute come back ticked.
                string value = node.InnerText;
                if (node.Attributes.Count > 0)
                {
                    value = "1";
                }
                SetControlValue(userControl.FindName(node.Name), value);
            }
        }

        /// <summary>
        /// FindName returns null for an element name with no matching control; null fails every
        /// type test here, so such elements are ignored. Controls of other types, such as a Label,
        /// are also left alone.
        /// </summary>
        private void SetControlValue(object obj, string value)
        {
            if (obj is System.Windows.Controls.TextBox)
            {
                ((System.Windows.Controls.TextBox)obj).Text = value;
            }

            if (obj is MyTextBoxMultiSelect)
            {
                ((MyTextBoxMultiSelect)obj).Text = value;
            }

            if (obj is System.Windows.Controls.ComboBox)
            {
                // A bound ComboBox is matched by SelectedValue, which is the CODE column after
                // FillDict. An unbound one treats the value as an index, so "2" selects the third
                // item and "-1" clears the selection.
                if ((obj as System.Windows.Controls.ComboBox).ItemsSource != null)
                {
                    (obj as System.Windows.Controls.ComboBox).SelectedValue = value;
                }
                else
                {
                    (obj as System.Windows.Controls.ComboBox).SelectedIndex = Int32.Parse(value);
                }
            }

            if (obj is System.Windows.Controls.CheckBox)
            {
                // Only the exact string "1" ticks the box; any other text unticks it.
                if (value == "1")
                {
                    ((System.Windows.Controls.CheckBox)obj).IsChecked = true;
                }
                else
                {
                    ((System.Windows.Controls.CheckBox)obj).IsChecked = false;
                }
            }

            if (obj is System.Windows.Controls.RadioButton)
            {
                if (value == "1")
                {
                    ((System.Windows.Controls.RadioButton)obj).IsChecked = true;
                }
                else
                {
                    ((System.Windows.Controls.RadioButton)obj).IsChecked = false;
                }
            }

            // DateTime.Parse uses the current culture, so it reads the short date text the save
            // writes under the same culture; an empty or unparsable value throws and ends the
            // load.
            if (obj is MyDatePicker)
            {
                ((MyDatePicker)obj).SelectedDate = System.DateTime.Parse(value);
            }
        }

        //获得控件的值
        public string GetControlXMLData(UserControl userControl)
        {
            // Resets the shared document to an empty root before each save, so earlier loads or
            // saves leave nothing behind. InnerXml returns a string, so the GB2312 declaration is
            // simply part of the returned text.
            xmlDoc.LoadXml(@"<?xml version=""1.0"" encoding=""GB2312""?> <root/>");
            GetPageFirstContainer(userControl.Content);
            // Every qualifying control appends elements to xmlDoc during this walk, so element
            // order follows the visit order of GetContentControl.
            GetContentControl(this.mainGrid);

            return xmlDoc.InnerXml;
        }

        //遍历Grid容器的所有子项
        private void GetContentControl(Grid grid)
        {
            // Visits a Grid in a fixed order: its own direct controls, then each Expander's
            // content, then each DockPanel's direct children, then each nested Grid recursively.
            // Controls inside other panel types, or inside containers nested within a DockPanel,
            // are not reached.
            GetChildControl(grid);
            var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
            foreach (System.Windows.Controls.Expander expander in from ct in controls.Cast<Control>() where ct is System.Windows.Controls.Expander select ct)
            {
                // An Expander's content must itself be a Grid; the cast throws otherwise, and this
                // method has no catch of its own.
                GetContentControl((Grid)expander.Content);

            }
            var dockPanels = from ct in grid.Children.Cast<object>() where ct is DockPanel select ct;
            // The null test passes for every item, since only DockPanel instances reach it; each
            // DockPanel is searched for its direct children only.
            foreach (DockPanel dockPanel in from ct in dockPanels.Cast<DockPanel>() where ct != null select ct)
            {
                GetChildControl(dockPanel);
            }
            foreach (var item2 in from ct in grid.Children.Cast<object>() where ct is Grid select ct)
            {
                GetContentControl((Grid)item2);
            }
        }

        //遍历Grid容器项中的子控件，并创建子控件的节点
        private void GetChildControl(Grid grid)
        {
            if (grid.Children.Count > 0)
            {
                try
                {
                    // Picks visible controls whose Tag text contains the exact, case-sensitive
                    // marker <createXML>Y</createXML>; controls without a Tag are dropped before
                    // ToString is called. The queries run lazily inside createControlXML, still
                    // under this try.
                    var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var visibleControls = from ct in controls.Cast<Control>() where ct.Tag != null select ct;
                    visibleControls = from ct in visibleControls.Cast<Control>() where ct.Visibility == Visibility.Visible select ct;
                    visibleControls = from ct in visibleControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<createXML>Y</createXML>") > -1 select ct;
                    createControlXML(visibleControls);
                }
                catch
                {
                }

            }
        }

        //遍历DockPanel容器项中的子控件，并创建子控件的节点
        private void GetChildControl(DockPanel dockPanel)
        {
            // Same selection as the Grid overload, applied to a DockPanel's direct children.
            if (dockPanel.Children.Count > 0)
            {
                try
                {
                    var controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var visibleControls = from ct in controls.Cast<Control>() where ct.Tag != null select ct;
                    visibleControls = from ct in visibleControls.Cast<Control>() where ct.Visibility == Visibility.Visible select ct;
                    visibleControls = from ct in visibleControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<createXML>Y</createXML>") > -1 select ct;
                    createControlXML(visibleControls);
                }
                catch
                {
                }

            }
        }

        //创建子控件的节点
        private void createControlXML(IEnumerable<Control> ctrls)
        {
            // For each control, builds a comma-separated element path from the Tag's FATHERNODE
            // and the control name, picks a value by control type and hands both to SetXMLValue. A
            // failure on one control is swallowed and the loop moves to the next.
            foreach (var ctrl in ctrls)
            {
                try
                {
                    XmlDocument xmlTag = new XmlDocument();
                    // The whole Tag is upper-cased before parsing, so lookups use upper-case
                    // element names and the FATHERNODE and CODE values come out upper-case too.
                    // The Tag's root element may be written in any case, since it becomes ROOT.
                    xmlTag.LoadXml(ctrl.Tag.ToString().ToUpper());
                    string strXmlNode = "";
                    string strXmlValue = "";

                    XmlNode xn = xmlTag.SelectSingleNode("ROOT/FATHERNODE");
                    if (xn != null)
                    {
                        strXmlNode = xn.InnerText;
                    }
                    if (strXmlNode.Trim().Length == 0)
                    {
                        strXmlNode = ctrl.Name;
                    }
                    else
                    {
                        // The control's own name is not upper-cased. Example: FATHERNODE
                        // "smoke,habit" on a control named chkDaily gives "SMOKE,HABIT,chkDaily";
                        // a missing or blank FATHERNODE gives just "chkDaily".
                        strXmlNode = strXmlNode + "," + ctrl.Name;
                    }

                    // CODE, when present and non-empty, becomes the value written for a ticked
                    // CheckBox or RadioButton; the other control types ignore it.
                    xn = xmlTag.SelectSingleNode("ROOT/CODE");
                    if (xn != null)
                    {
                        if (xn.InnerText.Length > 0)
                        {
                            strXmlValue = xn.InnerText;
                        }
                    }

                    if ((ctrl.Visibility == Visibility.Visible))
                    {
                        if (ctrl is System.Windows.Controls.TextBox)
                        {
                            System.Windows.Controls.TextBox xCtrl = ctrl as System.Windows.Controls.TextBox;
                            // A TextBox is written only when it holds non-whitespace text, and the
                            // untrimmed text is what gets stored.
                            if (xCtrl.Text.Trim().Length > 0)
                            {
                                SetXMLValue(strXmlNode, xCtrl.Text);
                            }
                        }

                        if (ctrl is MyTextBoxMultiSelect)
                        {
                            MyTextBoxMultiSelect xCtrl = ctrl as MyTextBoxMultiSelect;
                            if (!string.IsNullOrEmpty(xCtrl.Text))
                            {
                                SetXMLValue(strXmlNode, xCtrl.Text);
                            }
                            // continue skips all the later type tests for this control.
                            continue;
                        }

                        if (ctrl is System.Windows.Controls.Label)
                        {
                            // A Label carries no value and gets a marker instead. SetXMLValue
                            // keeps the marker as the text of a top-level element but drops it for
                            // an element under a parent path, leaving an empty element.
                            SetXMLValue(strXmlNode);
                        }

                        if (ctrl is System.Windows.Controls.ComboBox)
                        {
                            System.Windows.Controls.ComboBox xCtrl = ctrl as System.Windows.Controls.ComboBox;
                            // A bound ComboBox writes its SelectedValue; with nothing selected
                            // that is null, ToString throws and the catch skips the control. An
                            // unbound one writes SelectedIndex, so no selection is written as
                            // "-1".
                            if (xCtrl.ItemsSource != null)
                            {
                                SetXMLValue(strXmlNode, xCtrl.SelectedValue.ToString());
                            }
                            else
                            {
                                SetXMLValue(strXmlNode, xCtrl.SelectedIndex.ToString());
                            }
                        }

                        if (ctrl is System.Windows.Controls.CheckBox)
                        {
                            System.Windows.Controls.CheckBox xCtrl = ctrl as System.Windows.Controls.CheckBox;
                            // Only a ticked box is written. Unticked or indeterminate boxes
                            // produce no element, so a later load leaves those controls as they
                            // were.
                            if (xCtrl.IsChecked.GetValueOrDefault() && xCtrl.IsChecked.HasValue)
                            {
                                // Without a CODE, the box's Content text becomes the value. The
                                // value goes into an attribute, which is what makes the load treat
                                // the element as ticked.
                                if (strXmlValue.Length == 0)
                                {
                                    strXmlValue = xCtrl.Content.ToString();
                                }
                                SetXMLValue(strXmlNode, strXmlValue, true);
                            }
                        }

                        if (ctrl is System.Windows.Controls.RadioButton)
                        {
                            System.Windows.Controls.RadioButton xCtrl = ctrl as System.Windows.Controls.RadioButton;
                            // RadioButtons follow the same rules as CheckBoxes.
                            if (xCtrl.IsChecked.GetValueOrDefault() && xCtrl.IsChecked.HasValue)
                            {
                                if (strXmlValue.Length == 0)
                                {
                                    strXmlValue = xCtrl.Content.ToString();
                                }
                                SetXMLValue(strXmlNode, strXmlValue, true);
                            }
                        }

                        if (ctrl is MyDatePicker)
                        {
                            MyDatePicker xCtrl = ctrl as MyDatePicker;
                            // A disabled date picker is not written. An enabled one with no date
                            // makes SelectedDate.Value throw, and the catch skips it. The date is
                            // stored as current-culture short date text, dropping the time.
                            if (xCtrl.IsEnabled)
                            {
                                SetXMLValue(strXmlNode, xCtrl.SelectedDate.Value.ToShortDateString());
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        //设置XML中的值（节点名和值）
        private void SetXMLValue(string nodeName, string value)
        {
            // Plain text value, written as element text rather than an attribute.
            SetXMLValue(nodeName, value, false);
        }

        private void SetXMLValue(string nodeName)
        {
            // Writes the marker "◆", which the three-argument overload treats as no value for
            // nested elements.
            SetXMLValue(nodeName, "◆", false);
        }

        //设置XML中的值
        private void SetXMLValue(string nodeName, string value, bool isSelectBox)
        {
            // For a single-part name the element goes straight under root. For a path, each parent
            // name is looked up anywhere in the document, not only under the previous parent, so a
            // parent created earlier by another control is reused. Elements with the same leaf
            // name are not replaced: each call appends another.
            XmlNode node = xmlDoc.SelectSingleNode("root");
            XmlElement xmlElement = null;
            // Example: "SMOKE,HABIT,chkDaily" splits into three parts; SMOKE and HABIT are parents
            // and chkDaily is the element written.
            string[] arrNodeName = nodeName.Split(',');

            if (arrNodeName.Length == 1)
            {
                xmlElement = xmlDoc.CreateElement(nodeName);
                // A ticked box's value goes into an attribute, as with a parent path, so load
                // recognises it as ticked.
                if (isSelectBox)
                {
                    xmlElement.SetAttribute("value", value);
                }
                else
                {
                    xmlElement.InnerText = value;
                }
                node.AppendChild(xmlElement);
                return;
            }
            else
            {
                string subRootStr = string.Empty;

                for (int i = 0; i < arrNodeName.Length - 1; i++)
                {
                    subRootStr = arrNodeName[i];
                    // SelectNode reports only through selectNode, so a value left from the
                    // previous part would otherwise be returned when this part has no match.
                    selectNode = null;
                    XmlNode parentNode = node;
                    node = SelectNode(xmlDoc.SelectSingleNode("root"), subRootStr);
                    if (node == null)
                    {
                        // When a parent is missing, it is created under the previous parent, found
                        // or created, or under root for the first. For "A,B,x" with neither
                        // present, A goes under root and B under root/A.
                        xmlElement = xmlDoc.CreateElement(subRootStr);
                        node = parentNode.AppendChild(xmlElement);
                    }
                }

                xmlElement = xmlDoc.CreateElement(arrNodeName[arrNodeName.Length - 1]);
                // For a nested element the Label marker leaves the element empty; any other value
                // becomes an attribute for ticked boxes and element text otherwise.
                if (value != "◆")
                {
                    if (isSelectBox)
                    {
                        xmlElement.SetAttribute("value", value);
                    }
                    else
                    {
                        xmlElement.InnerText = value;
                    }
                }
                node.AppendChild(xmlElement);
            }
        }

        //查询节点
        private XmlNode SelectNode(XmlNode node, string nodeName)
        {
            // Depth-first search over the whole subtree, comparing each node's upper-cased name
            // with nodeName as given, so nodeName has to be upper-case to match. The recursive
            // results are ignored: a match is recorded in selectNode, later matches in document
            // order overwrite earlier ones, and children of a matching node are not searched.
            if (node.Name.ToUpper() != nodeName)
            {
                foreach (XmlNode xn in node.ChildNodes)
                {
                    SelectNode(xn, nodeName);
                }
            }
            else
            {
                this.selectNode = node;
            }

            // Returns whatever selectNode holds, which is null only when the caller cleared it and
            // no node matched.
            return this.selectNode;
        }

        //设置选择控件的状态
        public void SetControlModifyState(UserControl userControl, object control)
        {
            // Applies rules stored in a CheckBox's or RadioButton's Tag: its ticked or unticked
            // state picks a branch of rules, and those rules change other controls on the form.
            // Other control types are ignored.
            if (control is System.Windows.Controls.CheckBox)
            {
                System.Windows.Controls.CheckBox cbox = (System.Windows.Controls.CheckBox)control;
                // IsChecked.Value throws for an indeterminate box, and a null Tag throws on
                // ToString; nothing here catches either.
                SetSelectControlState(userControl, cbox.Tag.ToString(), cbox.IsChecked.Value);

            }
            if (control is System.Windows.Controls.RadioButton)
            {
                System.Windows.Controls.RadioButton rbtn = (System.Windows.Controls.RadioButton)control;
                SetSelectControlState(userControl, rbtn.Tag.ToString(), rbtn.IsChecked.Value);
            }
        }

        //设置控件的显示、可用等状态
        private void SetSelectControlState(UserControl userControl, string strXML, bool isChecked)
        {
            // This Tag is parsed as written, without upper-casing, so root, ModifState and the
            // branch names are case-sensitive. Example:
            // <root><ModifState><true><txtYears><IsEnabled>true</IsEnabled></txtYears></true></ModifState></root>
            // enables and focuses txtYears when the box becomes ticked; unticking does nothing,
            // because there is no false branch.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(strXML);
            XmlNode node = xml.SelectSingleNode("root/ModifState");
            if (node != null)
            {
                // bool.ToString gives "True" or "False", lower-cased here to pick the <true> or
                // <false> branch.
                node = node.SelectSingleNode(isChecked.ToString().ToLower());
                if (node != null)
                {
                    // Resetting the flag gives focus to the first control this change enables or
                    // shows.
                    isSetFocus = false;
                    foreach (XmlNode xn in node.ChildNodes)
                    {
                        // Each child element of the branch names a target control through
                        // FindName; a name with no control is ignored.
                        SetControlModifyState(xn, userControl.FindName(xn.Name));
                    }
                }
            }
        }

        //设置任意节点控件状态
        private void SetControlModifyState(XmlNode node, object obj)
        {
            if (obj != null)
            {
                // Only Control instances are changed. Each child of the rule element is one
                // property setting, applied in document order.
                if (obj is Control)
                {
                    Control ctrl = obj as Control;
                    foreach (XmlNode xn in node.ChildNodes)
                    {
                        if (xn.Name == "IsEnabled")
                        {
                            // Exactly "true" enables the control; any other text disables it.
                            if (xn.InnerText == "true")
                            {
                                ctrl.IsEnabled = true;
                                if (!isSetFocus)
                                {
                                    ctrl.Focus();
                                    isSetFocus = true;
                                }
                            }
                            else
                            {
                                // Disabling clears TextBox and MyTextBoxMultiSelect text, so their
                                // old values drop out of the next save; a disabled MyDatePicker is
                                // skipped by the save directly.
                                ctrl.IsEnabled = false;
                                if (ctrl is System.Windows.Controls.TextBox)
                                {
                                    (ctrl as System.Windows.Controls.TextBox).Text = string.Empty;
                                }
                                else
                                {
                                    if (ctrl is MyTextBoxMultiSelect)
                                    {
                                        (ctrl as MyTextBoxMultiSelect).Text = string.Empty;
                                    }
                                }
                            }
                        }
                        // Ticks a CheckBox or RadioButton for exactly "true" and unticks it for
                        // anything else; other control types ignore this setting.
                        if (xn.Name == "IsChecked")
                        {
                            bool isChecked = false;
                            if (xn.InnerText == "true")
                            {
                                isChecked = true;

                            }

                            if (obj is System.Windows.Controls.CheckBox)
                            {
                                ((System.Windows.Controls.CheckBox)obj).IsChecked = isChecked;
                            }
                            else if (obj is System.Windows.Controls.RadioButton)
                            {
                                ((System.Windows.Controls.RadioButton)obj).IsChecked = isChecked;
                            }
                        }
                        if (xn.Name == "Visibility")
                        {
                            // Only the exact text "Visible" shows the control; anything else hides
                            // it with Hidden, which keeps its layout space. Hidden controls are
                            // left out of the save, since it selects visible controls only.
                            if (xn.InnerText == "Visible")
                            {
                                ctrl.Visibility = Visibility.Visible;
                                if (!isSetFocus)
                                {
                                    ctrl.Focus();
                                    isSetFocus = true;
                                }
                            }
                            else
                            {
                                ctrl.Visibility = Visibility.Hidden;
                                if (ctrl is System.Windows.Controls.TextBox)
                                {
                                    (ctrl as System.Windows.Controls.TextBox).Text = string.Empty;
                                }
                                else
                                {
                                    if (ctrl is MyTextBoxMultiSelect)
                                    {
                                        (ctrl as MyTextBoxMultiSelect).Text = string.Empty;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        #endregion 获得健康档案录入内容

        #region 填充控件的字典项

        //填充页面所有字典
        public void FillDict(UserControl userControl)
        {
            // Binds dictionary data to the form's ComboBox and MySpeltBox controls, found by the
            // same container walk as the save.
            GetPageFirstContainer(userControl.Content);
            GetContentControl_DICT(this.mainGrid);
        }

        //遍历Grid容器的所有子项
        private void GetContentControl_DICT(Grid grid)
        {
            // Same visit order as GetContentControl, calling the dictionary helpers instead.
            GetChildControl_DICT(grid);
            var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
            foreach (System.Windows.Controls.Expander expander in from ct in controls.Cast<Control>() where ct is System.Windows.Controls.Expander select ct)
            {
                GetContentControl_DICT((Grid)expander.Content);

            }
            var dockPanels = from ct in grid.Children.Cast<object>() where ct is DockPanel select ct;
            foreach (DockPanel dockPanel in from ct in dockPanels.Cast<DockPanel>() where ct != null select ct)
            {
                GetChildControl_DICT(dockPanel);
            }
            foreach (var item2 in from ct in grid.Children.Cast<object>() where ct is Grid select ct)
            {
                GetContentControl_DICT((Grid)item2);
            }
        }

        //遍历Grid容器项中的子控件，并填充指定的字典项
        private void GetChildControl_DICT(Grid grid)
        {
            if (grid.Children.Count > 0)
            {
                try
                {
                    var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var cmbControls = from ct in controls.Cast<Control>() where ct.Tag != null select ct;
                    // Selects controls whose Tag contains the exact, case-sensitive <DICTName>
                    // element, except where it is the empty pair <DICTName></DICTName>. A
                    // self-closing element fails the first test; one holding only spaces passes
                    // both.
                    cmbControls = from ct in cmbControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<DICTName>") > -1 select ct;
                    cmbControls = from ct in cmbControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<DICTName></DICTName>") < 0 select ct;
                    FillComboxDict(cmbControls);
                }
                catch
                {
                }

            }
        }

        //遍历DockPanel容器项中的子控件，并填充指定的字典项
        private void GetChildControl_DICT(DockPanel dockPanel)
        {
            // Same selection for a DockPanel's direct children.
            if (dockPanel.Children.Count > 0)
            {
                try
                {
                    var controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var cmbControls = from ct in controls.Cast<Control>() where ct.Tag != null select ct;
                    cmbControls = from ct in cmbControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<DICTName>") > -1 select ct;
                    cmbControls = from ct in cmbControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<DICTName></DICTName>") < 0 select ct;
                    FillComboxDict(cmbControls);
                }
                catch
                {
                }

            }
        }

        //填充ComboBox中的字典项
        private void FillComboxDict(IEnumerable<Control> ctrls)
        {
            foreach (var ctrl in ctrls)
            {
                try
                {
                    DataTable dict = null;

                    XmlDocument xmlTag = new XmlDocument();
                    // Parsed upper-cased, so the dictionary name passed to ClientCache is
                    // upper-case however the Tag writes it.
                    xmlTag.LoadXml(ctrl.Tag.ToString().ToUpper());
                    XmlNode xn = xmlTag.SelectSingleNode("ROOT/DICTNAME");
                    if (xn != null)
                    {
                        // Looks up the dictionary for GlobalClass.LoginOrgID and uses its first
                        // table; any failure here skips this control through the catch.
                        dict = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, xn.InnerText).Tables[0];
                        if (dict != null)
                        {
                            if (ctrl is System.Windows.Controls.ComboBox)
                            {
                                System.Windows.Controls.ComboBox cboBox = ctrl as System.Windows.Controls.ComboBox;
                                // ComboBoxes show the NAME column and use CODE as SelectedValue,
                                // so the save writes codes and the load and default code select by
                                // code.
                                cboBox.ItemsSource = dict.AsDataView();
                                cboBox.DisplayMemberPath = "NAME";
                                cboBox.SelectedValuePath = "CODE";
                            }
                            if (ctrl is MySpeltBox)
                            {
                                MySpeltBox mySpeltBox = ctrl as MySpeltBox;
                                // A MySpeltBox receives the whole table rather than a view.
                                mySpeltBox.DataSource = dict;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion 填充控件的字典项

        #region 清空控件

        //遍历全部控件
        public void EmptyControlData(UserControl userControl)
        {
            // Resets every ComboBox, TextBox, MyTextBoxMultiSelect, CheckBox, RadioButton and
            // MyDatePicker reached by the container walk, whatever its Tag or visibility.
            GetPageFirstContainer(userControl.Content);
            GetContentControl_Empty(this.mainGrid);
        }

        //遍历Grid容器的所有子项
        private void GetContentControl_Empty(Grid grid)
        {
            // Same visit order as GetContentControl, calling the clearing helpers.
            GetChildControl_Empty(grid);
            var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
            foreach (System.Windows.Controls.Expander expander in from ct in controls.Cast<Control>() where ct is System.Windows.Controls.Expander select ct)
            {
                GetContentControl_Empty((Grid)expander.Content);

            }
            var dockPanels = from ct in grid.Children.Cast<object>() where ct is DockPanel select ct;
            foreach (DockPanel dockPanel in from ct in dockPanels.Cast<DockPanel>() where ct != null select ct)
            {
                GetChildControl_Empty(dockPanel);
            }
            foreach (var item2 in from ct in grid.Children.Cast<object>() where ct is Grid select ct)
            {
                GetContentControl_Empty((Grid)item2);
            }
        }

        //遍历Grid容器项中的子控件，并清空控件
        private void GetChildControl_Empty(Grid grid)
        {
            if (grid.Children.Count > 0)
            {
                try
                {
                    //ComboBox控件
                    var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    // Each control type is cleared in its own pass over the container's children,
                    // in the order ComboBox, TextBox, MyTextBoxMultiSelect, CheckBox, RadioButton,
                    // MyDatePicker.
                    var cmbControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.ComboBox select ct;
                    EmptyControl(cmbControls);

                    //TextBox控件
                    controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var txtControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.TextBox select ct;
                    EmptyControl(txtControls);

                    //MyTextBoxMultiSelect控件
                    controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var mtxtControls = from ct in controls.Cast<Control>() where ct is MyTextBoxMultiSelect select ct;
                    EmptyControl(mtxtControls);

                    //CheckBox控件
                    controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var cbControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.CheckBox select ct;
                    EmptyControl(cbControls);

                    //RadioButton控件
                    controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var rbControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.RadioButton select ct;
                    EmptyControl(rbControls);

                    //MyDatePicker控件
                    controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var dpControls = from ct in controls.Cast<Control>() where ct is MyDatePicker select ct;
                    EmptyControl(dpControls);
                }
                catch
                {
                }
            }
        }

        //遍历DockPanel容器项中的子控件，并清空控件
        private void GetChildControl_Empty(DockPanel dockPanel)
        {
            // Same passes for a DockPanel's direct children.
            if (dockPanel.Children.Count > 0)
            {
                try
                {
                    //ComboBox控件
                    var controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var cmbControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.ComboBox select ct;
                    EmptyControl(cmbControls);

                    //TextBox控件
                    controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var txtControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.TextBox select ct;
                    EmptyControl(txtControls);

                    //MyTextBoxMultiSelect控件
                    controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var mtxtControls = from ct in controls.Cast<Control>() where ct is MyTextBoxMultiSelect select ct;
                    EmptyControl(mtxtControls);

                    //CheckBox控件
                    controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var cbControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.CheckBox select ct;
                    EmptyControl(cbControls);

                    //RadioButton控件
                    controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var rbControls = from ct in controls.Cast<Control>() where ct is System.Windows.Controls.RadioButton select ct;
                    EmptyControl(rbControls);

                    //MyDatePicker控件
                    controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var dpControls = from ct in controls.Cast<Control>() where ct is MyDatePicker select ct;
                    EmptyControl(dpControls);
                }
                catch
                {
                }
            }
        }

        //循环清空指定的控件
        private void EmptyControl(IEnumerable<Control> ctrls)
        {
            // Each branch ends with continue, so a control is reset only by the first type test it
            // matches.
            foreach (var ctrl in ctrls)
            {
                try
                {
                    if (ctrl is System.Windows.Controls.TextBox)
                    {
                        System.Windows.Controls.TextBox xCtrl = ctrl as System.Windows.Controls.TextBox;
                        xCtrl.Text = string.Empty;
                        continue;
                    }
                    if (ctrl is MyTextBoxMultiSelect)
                    {
                        MyTextBoxMultiSelect xCtrl = ctrl as MyTextBoxMultiSelect;
                        xCtrl.Text = string.Empty;
                        continue;
                    }
                    if (ctrl is System.Windows.Controls.ComboBox)
                    {
                        System.Windows.Controls.ComboBox xCtrl = ctrl as System.Windows.Controls.ComboBox;
                        // SelectedIndex -1 leaves no item selected, whether or not the ComboBox is
                        // bound.
                        xCtrl.SelectedIndex = -1;
                        continue;
                    }
                    if (ctrl is System.Windows.Controls.CheckBox)
                    {
                        System.Windows.Controls.CheckBox xCtrl = ctrl as System.Windows.Controls.CheckBox;
                        xCtrl.IsChecked = false;
                        continue;
                    }
                    if (ctrl is System.Windows.Controls.RadioButton)
                    {
                        System.Windows.Controls.RadioButton xCtrl = ctrl as System.Windows.Controls.RadioButton;
                        xCtrl.IsChecked = false;
                        continue;
                    }
                    if (ctrl is MyDatePicker)
                    {
                        MyDatePicker xCtrl = ctrl as MyDatePicker;
                        // A date picker is set to the current date and time rather than left
                        // empty.
                        xCtrl.SelectedDate = System.DateTime.Now;
                        continue;
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region 控件取默认值

        //遍历全部控件
        public void SetDefaultValue(UserControl userControl)
        {
            // Applies the defaults written in the controls' Tags, using the same container walk as
            // the save.
            GetPageFirstContainer(userControl.Content);
            GetContentControl_DefaultValue(this.mainGrid);
        }

        //遍历Grid容器的所有子项
        private void GetContentControl_DefaultValue(Grid grid)
        {
            // Same visit order as GetContentControl, calling the default-value helpers.
            GetChildControl_DefaultValue(grid);
            var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
            foreach (System.Windows.Controls.Expander expander in from ct in controls.Cast<Control>() where ct is System.Windows.Controls.Expander select ct)
            {
                GetContentControl_DefaultValue((Grid)expander.Content);

            }

            var dockPanels = from ct in grid.Children.Cast<object>() where ct is DockPanel select ct;
            foreach (DockPanel dockPanel in from ct in dockPanels.Cast<DockPanel>() where ct != null select ct)
            {
                GetChildControl_DefaultValue(dockPanel);
            }
            foreach (var item2 in from ct in grid.Children.Cast<object>() where ct is Grid select ct)
            {
                GetContentControl_DefaultValue((Grid)item2);
            }
        }

        //遍历Grid容器项中的子控件，并填充指定的默认项
        private void GetChildControl_DefaultValue(Grid grid)
        {
            if (grid.Children.Count > 0)
            {
                try
                {
                    var controls = from ct in grid.Children.Cast<object>() where ct is Control select ct;
                    var defaultValueControls = from ct in controls.Cast<Control>() where ct.Tag != null select ct;
                    // Selects controls whose Tag contains a non-empty <default> element, tested
                    // case-sensitively; <default/> and <default></default> are skipped, but an
                    // element holding only spaces passes.
                    defaultValueControls = from ct in defaultValueControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<default>") > -1 select ct;
                    defaultValueControls = from ct in defaultValueControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<default></default>") < 0 select ct;
                    SetControlDefaultValue(defaultValueControls);
                }
                catch
                {
                }

            }
        }

        //遍历DockPanel容器项中的子控件，并填充指定的默认项
        private void GetChildControl_DefaultValue(DockPanel dockPanel)
        {
            if (dockPanel.Children.Count > 0)
            {
                try
                {
                    var controls = from ct in dockPanel.Children.Cast<Object>() where ct is Control select ct;
                    var defaultValueControls = from ct in controls.Cast<Control>() where ct.Tag != null select ct;
                    defaultValueControls = from ct in defaultValueControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<default>") > -1 select ct;
                    defaultValueControls = from ct in defaultValueControls.Cast<Control>() where ct.Tag.ToString().IndexOf("<default></default>") < 0 select ct;
                    SetControlDefaultValue(defaultValueControls);
                }
                catch
                {
                }

            }
        }

        //设置控件的默认值
        private void SetControlDefaultValue(IEnumerable<Control> ctrls)
        {
            // For each selected control, reads root/default from its Tag and applies it by control
            // type; a failure on one control moves on to the next.
            foreach (var ctrl in ctrls)
            {
                try
                {
                    string dfValue = string.Empty;
                    XmlDocument xmlTag = new XmlDocument();
                    // Parsed without upper-casing, so the path root/default is case-sensitive and
                    // the default keeps its case.
                    xmlTag.LoadXml(ctrl.Tag.ToString());
                    XmlNode xn = xmlTag.SelectSingleNode("root/default");
                    if (xn != null)
                    {
                        dfValue = xn.InnerText;
                    }
                    if (ctrl is System.Windows.Controls.TextBox)
                    {
                        System.Windows.Controls.TextBox xCtrl = ctrl as System.Windows.Controls.TextBox;
                        xCtrl.Text = dfValue;
                    }
                    if (ctrl is MyTextBoxMultiSelect)
                    {
                        MyTextBoxMultiSelect xCtrl = ctrl as MyTextBoxMultiSelect;
                        xCtrl.Text = dfValue;
                        // continue skips the remaining type tests for this control.
                        continue;
                    }
                    if (ctrl is System.Windows.Controls.ComboBox)
                    {
                        // A ComboBox default is applied as SelectedValue and matched against
                        // SelectedValuePath, which FillDict sets to CODE; without bound items
                        // nothing is selected.
                        System.Windows.Controls.ComboBox xCtrl = ctrl as System.Windows.Controls.ComboBox;
                        if (xCtrl.ItemsSource != null)
                        {
                            xCtrl.SelectedValue = dfValue;
                        }
                        else
                        {
                            xCtrl.SelectedValue = dfValue;
                        }
                    }
                    if (ctrl is System.Windows.Controls.CheckBox)
                    {
                        System.Windows.Controls.CheckBox xCtrl = ctrl as System.Windows.Controls.CheckBox;
                        // "1" ticks the box; any other default unticks it, as the load does.
                        if (dfValue == "1")
                        {
                            xCtrl.IsChecked = true;
                        }
                        else
                        {
                            xCtrl.IsChecked = false;
                        }
                    }
                    if (ctrl is System.Windows.Controls.RadioButton)
                    {
                        System.Windows.Controls.RadioButton xCtrl = ctrl as System.Windows.Controls.RadioButton;
                        if (dfValue == "1")
                        {
                            xCtrl.IsChecked = true;
                        }
                        else
                        {
                            xCtrl.IsChecked = false;
                        }
                    }
                    if (ctrl is MyDatePicker)
                    {
                        MyDatePicker xCtrl = ctrl as MyDatePicker;
                        try
                        {
                            // An unparsable default is ignored by the inner catch, leaving the
                            // date picker's date unchanged.
                            xCtrl.SelectedDate = System.DateTime.Parse(dfValue);
                        }
                        catch { }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion 控件取默认值

        #endregion 健康档案录入通用操作
    }
}
