using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Beltezo.Client.Toolkit
{
    /// <summary>
    /// A code/name picker over a DataTable with CODE and NAME columns (and SPELL_CODE where the
    /// dictionary has one). Typing lists the rows whose code or spell code starts with the text or
    /// whose name holds it; Enter, Tab or a click picks the row shown first or chosen. The box shows
    /// the picked NAME; CodeValue is its CODE, the empty string when nothing is picked.
    /// </summary>
    public class MySpeltBox : UserControl
    {
        public class CodeValueChangedEventArgs : EventArgs
        {
            public string NewCodeValue { get; set; }
        }

        public delegate void CodeValueChangedEventHandler(object sender, CodeValueChangedEventArgs e);

        /// <summary>Raised whenever the code changes, by the user or by the code.</summary>
        public event CodeValueChangedEventHandler CodeValueChangedEvent;

        public TextBox _txtSpell = new TextBox();
        private readonly ListBox _list = new ListBox { DisplayMemberPath = "NAME", MaxHeight = 240, MinWidth = 160 };
        private readonly Popup _popup = new Popup { StaysOpen = false };
        private DataTable _dataSource;
        private string _filter = string.Empty;
        private string _code = string.Empty;
        private bool _showing;

        public MySpeltBox()
        {
            _popup.PlacementTarget = _txtSpell;
            _popup.Child = _list;
            Grid grid = new Grid();
            grid.Children.Add(_txtSpell);
            grid.Children.Add(_popup);
            Content = grid;
            _txtSpell.TextChanged += (s, e) => Search();
            _txtSpell.PreviewKeyDown += SpellKeyDown;
            _list.PreviewMouseLeftButtonUp += (s, e) => Pick(_list.SelectedItem as DataRowView);
        }

        public DataTable DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                if (_code.Length > 0) SetCode(_code, true);
            }
        }

        public void InitDataSource(DataTable table)
        {
            DataSource = table;
        }

        /// <summary>A DataView row filter that limits the rows offered (and SelectFirst); empty for all.</summary>
        public string FilterString
        {
            get { return _filter; }
            set { _filter = value ?? string.Empty; }
        }

        /// <summary>CodeValue as a dependency property, so it can be bound (two-way by default) to a row's column.</summary>
        public static readonly DependencyProperty CodeValueProperty = DependencyProperty.Register("CodeValue", typeof(string), typeof(MySpeltBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCodeValueChanged));

        private static void OnCodeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MySpeltBox box = (MySpeltBox)d;
            string code = (string)e.NewValue ?? string.Empty;
            if (code != box._code) box.SetCode(code, true);
        }

        public string CodeValue
        {
            get { return _code; }
            set { SetCode(value ?? string.Empty, true); }
        }

        /// <summary>The NAME of the picked row; setting a name picks its row, null or an unknown name clears.</summary>
        public string NameValue
        {
            get
            {
                DataRowView row = Find(_code);
                return row == null ? string.Empty : row["NAME"].ToString();
            }
            set
            {
                DataRowView row = null;
                foreach (DataRowView r in Rows(string.Empty))
                    if (r["NAME"].ToString() == value) { row = r; break; }
                CodeValue = row == null ? null : row["CODE"].ToString();
            }
        }

        /// <summary>The text in the box, as typed or as shown for the picked row.</summary>
        public string TextValue
        {
            get { return _txtSpell.Text; }
            set
            {
                _showing = true;
                _txtSpell.Text = value;
                _showing = false;
            }
        }

        /// <summary>Picks the first row the filter lets through, or clears when there is none.</summary>
        public void SelectFirst()
        {
            DataView rows = Rows(string.Empty);
            CodeValue = rows.Count > 0 ? rows[0]["CODE"].ToString() : null;
        }

        private DataView Rows(string condition)
        {
            if (_dataSource == null) return new DataView();
            string filter = _filter.Length == 0 ? condition : condition.Length == 0 ? _filter : "(" + _filter + ") AND (" + condition + ")";
            return new DataView(_dataSource, filter, string.Empty, DataViewRowState.CurrentRows);
        }

        private DataRowView Find(string code)
        {
            if (_dataSource == null || code.Length == 0) return null;
            DataView rows = new DataView(_dataSource, "CONVERT(CODE, 'System.String') = '" + code.Replace("'", "''") + "'", string.Empty, DataViewRowState.CurrentRows);
            return rows.Count > 0 ? rows[0] : null;
        }

        /// <summary>Takes the code and, with show, shows its name (the code itself while its row is unknown).</summary>
        private void SetCode(string code, bool show)
        {
            string old = _code;
            _code = code;
            // Keeps the property (and so a bound column) in step; from OnCodeValueChanged it is already
            // equal, and a null (a DBNull column) counts as the empty code, so opening a row writes nothing.
            if (((string)GetValue(CodeValueProperty) ?? string.Empty) != code) SetCurrentValue(CodeValueProperty, code);
            if (show)
            {
                DataRowView row = Find(code);
                TextValue = row == null ? code : row["NAME"].ToString();
            }
            if (old != code && CodeValueChangedEvent != null)
                CodeValueChangedEvent(this, new CodeValueChangedEventArgs { NewCodeValue = code });
        }

        /// <summary>Typed text drops the picked code and lists the rows that match it.</summary>
        private void Search()
        {
            if (_showing) return;
            SetCode(string.Empty, false);
            string condition = _dataSource == null ? string.Empty : SpellFilter(_dataSource, _txtSpell.Text);
            if (condition.Length == 0)
            {
                _popup.IsOpen = false;
                return;
            }
            _list.ItemsSource = Rows(condition);
            _list.SelectedIndex = 0;
            _popup.IsOpen = _list.Items.Count > 0;
        }

        /// <summary>
        /// The row filter for typed text: the rows whose code or spell code starts with it or whose name
        /// holds it; the empty string when nothing is typed.
        /// </summary>
        public static string SpellFilter(DataTable table, string typed)
        {
            string text = typed.Trim().Replace("'", "''");
            foreach (char c in "[]*%") text = text.Replace(c.ToString(), string.Empty);
            if (text.Length == 0) return string.Empty;
            string condition = "CONVERT(CODE, 'System.String') LIKE '" + text + "*' OR NAME LIKE '*" + text + "*'";
            if (table.Columns.Contains("SPELL_CODE")) condition += " OR SPELL_CODE LIKE '" + text + "*'";
            return condition;
        }

        private void SpellKeyDown(object sender, KeyEventArgs e)
        {
            if (!_popup.IsOpen) return;
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                _list.SelectedIndex = Math.Max(0, Math.Min(_list.Items.Count - 1, _list.SelectedIndex + (e.Key == Key.Down ? 1 : -1)));
                _list.ScrollIntoView(_list.SelectedItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                Pick(_list.SelectedItem as DataRowView);
                e.Handled = e.Key == Key.Enter;
            }
            else if (e.Key == Key.Escape)
            {
                _popup.IsOpen = false;
            }
        }

        private void Pick(DataRowView row)
        {
            _popup.IsOpen = false;
            if (row != null) CodeValue = row["CODE"].ToString();
        }
    }

    /// <summary>The spell-search text box: the same picker, used where a code is typed or picked in a form.</summary>
    public class MySpeltTextBox : MySpeltBox { }
}
