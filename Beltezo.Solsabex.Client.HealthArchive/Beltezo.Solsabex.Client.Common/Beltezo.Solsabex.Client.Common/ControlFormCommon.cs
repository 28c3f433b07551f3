using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Client.Toolkit;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.Common
{
    /// <summary>
    /// Binds a screen's named input controls to the registration of its layout name and to one ROOT
    /// document. The registration (IServiceUtility.GetFormControlConfig) gives per control its title,
    /// dictionary, default value and required / numeric flags; combo and spelt boxes get their items
    /// from the dictionary named there. The document has one element per named input control, whose
    /// text is the control's value: text boxes their text, date pickers yyyy-MM-dd, check and radio
    /// buttons 1 or 0, combo and spelt boxes the picked code (the typed text when none is picked),
    /// with the attributes CODE (the code, empty when none is picked) and NAME (the text shown).
    /// On loading, an element without CODE gives the code by its text (as MyXMLEdit.CDataTableToXml).
    /// </summary>
    public class ControlFormCommon
    {
        private UserControl _owner;
        private DataTable _config = new DataTable();
        private readonly List<Control> _controls = new List<Control>();
        private XElement _xml;

        /// <summary>Reads the registration of the layout name and binds the owner's controls to it.</summary>
        public void ReloadXaml(UserControl owner, string formName)
        {
            _owner = owner;
            _config = ServiceProxy<IServiceUtility, DataTable>.Create(x => x.GetFormControlConfig(formName));
            _controls.Clear();
            Collect(owner);
            foreach (DataRow row in _config.Rows)
            {
                Control control = Find(row["CONTROL_NAME"].ToString());
                if (control == null || row["DICT_NAME"].IsNull()) continue;
                DataTable dict = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, row["DICT_NAME"].ToString()).Tables[0];
                if (control is MySpeltBox) ((MySpeltBox)control).InitDataSource(dict);
                if (control is MyComboBox) ((MyComboBox)control).SetItemsSource(dict.DefaultView);
            }
        }

        private void Collect(DependencyObject parent)
        {
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                Control control = child as Control;
                bool input = child is TextBox || child is ComboBox || child is DatePicker || child is ToggleButton || child is MySpeltBox || child is MyTextBoxMultiSelect;
                if (input && control.Name.Length > 0) _controls.Add(control);
                else if (!input) Collect(child);
            }
        }

        private Control Find(string name)
        {
            return _controls.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The owner's control of that name.</summary>
        public Control GetFormControl(string name)
        {
            return _owner.FindName(name) as Control;
        }

        /// <summary>The control's value as text: its text, code (else typed text), date (yyyy-MM-dd) or 1/0.</summary>
        private static string Value(Control control)
        {
            if (control is MySpeltBox) return ((MySpeltBox)control).CodeValue.Length > 0 ? ((MySpeltBox)control).CodeValue : ((MySpeltBox)control).TextValue;
            if (control is MyTextBoxMultiSelect) return ((MyTextBoxMultiSelect)control).Text;
            if (control is ComboBox) return Convert.ToString(((ComboBox)control).SelectedValue ?? ((ComboBox)control).Text);
            if (control is DatePicker) return ((DatePicker)control).SelectedDate?.ToString("yyyy-MM-dd") ?? string.Empty;
            if (control is ToggleButton) return ((ToggleButton)control).IsChecked == true ? "1" : "0";
            return (control as TextBox)?.Text ?? string.Empty;
        }

        private static void SetValue(Control control, string text, string code)
        {
            DateTime date;
            if (control is MySpeltBox)
            {
                ((MySpeltBox)control).CodeValue = code;
                if (code.Length == 0) ((MySpeltBox)control).TextValue = text;
            }
            else if (control is MyTextBoxMultiSelect) ((MyTextBoxMultiSelect)control).Text = text;
            else if (control is ComboBox)
            {
                ComboBox combo = (ComboBox)control;
                combo.SelectedValue = code.Length == 0 ? null : code;
                if (combo.SelectedIndex < 0) combo.Text = text;
            }
            else if (control is DatePicker) ((DatePicker)control).SelectedDate = DateTime.TryParse(text, out date) ? date : (DateTime?)null;
            else if (control is ToggleButton) ((ToggleButton)control).IsChecked = text == "1";
            else if (control is TextBox) ((TextBox)control).Text = text;
        }

        /// <summary>The form as one ROOT document, which AddXMLData may then add to.</summary>
        public string GetControlXMLData()
        {
            _xml = new XElement("ROOT");
            foreach (Control control in _controls)
            {
                XElement field = new XElement(control.Name, Value(control));
                if (control is MySpeltBox) field.Add(new XAttribute("CODE", ((MySpeltBox)control).CodeValue), new XAttribute("NAME", ((MySpeltBox)control).TextValue));
                if (control is ComboBox) field.Add(new XAttribute("CODE", Convert.ToString(((ComboBox)control).SelectedValue)), new XAttribute("NAME", ((ComboBox)control).Text));
                _xml.Add(field);
            }
            return _xml.ToString();
        }

        /// <summary>Fills the controls named by the document's elements (other elements are left alone).</summary>
        public void SetControlXMLData(string xml)
        {
            foreach (XElement field in XElement.Parse(xml).Elements())
            {
                Control control = Find(field.Name.LocalName);
                if (control != null) SetValue(control, field.Value, (string)field.Attribute("CODE") ?? field.Value);
            }
        }

        public void EmptyControlValue()
        {
            foreach (Control control in _controls) SetValue(control, string.Empty, string.Empty);
        }

        /// <summary>Applies the registered defaults; SYSDATE is today, STAFF_CODE the login staff.</summary>
        public void SetControlDefaultValue()
        {
            foreach (DataRow row in _config.Rows)
            {
                Control control = Find(row["CONTROL_NAME"].ToString());
                string value = row["DEFAULT_VALUE"].ToString();
                if (control == null || value.Length == 0) continue;
                if (value == "SYSDATE") value = DateTime.Today.ToString("yyyy-MM-dd");
                if (value == "STAFF_CODE") value = GlobalClass.LoginStaffCode.ToString();
                SetValue(control, value, value);
            }
        }

        /// <summary>-1, with a message, when a required control is empty; else 0.</summary>
        public int CheckNull()
        {
            return Check("NOT_NULL", value => value.Length > 0, "不能为空！");
        }

        /// <summary>-1, with a message, when a numeric control holds text that is not a number; else 0.</summary>
        public int CheckTextInputNumber()
        {
            double number;
            return Check("IS_NUMBER", value => value.Length == 0 || double.TryParse(value, out number), "必须输入数字！");
        }

        private int Check(string flag, Func<string, bool> valid, string message)
        {
            foreach (DataRow row in _config.Rows)
            {
                Control control = Find(row["CONTROL_NAME"].ToString());
                if (control == null || row[flag].To<int>() != 1 || valid(Value(control).Trim())) continue;
                Message.Warn((row["CONTROL_TITLE"].IsNull() ? control.Name : row["CONTROL_TITLE"].ToString()) + message);
                control.Focus();
                return -1;
            }
            return 0;
        }

        /// <summary>Adds an element to the last GetControlXMLData document, under ROOT or under the parent element.</summary>
        public void AddXMLData(string nodeName, string parentNode, string value)
        {
            (parentNode == null ? _xml : _xml.Element(parentNode)).Add(new XElement(nodeName, value));
        }

        public string GetXMLDataAdded()
        {
            return _xml.ToString();
        }
    }
}
