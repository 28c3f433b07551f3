using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Beltezo.Client.Toolkit
{
    public class MyTextBox : TextBox { }

    public class MyRadioButton : RadioButton { }

    public class MyCheckBox : CheckBox { }

    public class MyLabel : Label { }

    public class MyButton : Button { }

    public class MyGroupBox : GroupBox { }

    /// <summary>A frame around one editing area.</summary>
    public class MyCommonEditor : ContentControl { }

    public class MyDatePicker : Microsoft.Windows.Controls.DatePicker { }

    public class MyDataGrid : Microsoft.Windows.Controls.DataGrid { }

    /// <summary>A combo box over dictionary rows: shows NAME, its value is CODE.</summary>
    public class MyComboBox : ComboBox
    {
        public void SetItemsSource(DataView view)
        {
            DisplayMemberPath = "NAME";
            SelectedValuePath = "CODE";
            ItemsSource = view;
        }
    }

    /// <summary>A box of several lines of text (several values, one per line or comma-separated).</summary>
    public class MyTextBoxMultiSelect : UserControl
    {
        private readonly TextBox _text = new TextBox { TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public MyTextBoxMultiSelect()
        {
            Content = _text;
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }

    /// <summary>A date range: from StartDate to EndDate, both days included; today to today at first.</summary>
    public class MyDateRange : UserControl
    {
        private readonly DatePicker _start = new DatePicker { SelectedDate = DateTime.Today, Width = 110 };
        private readonly DatePicker _end = new DatePicker { SelectedDate = DateTime.Today, Width = 110 };

        public MyDateRange()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_start);
            panel.Children.Add(new TextBlock { Text = "至", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) });
            panel.Children.Add(_end);
            Content = panel;
        }

        public DateTime StartDate
        {
            get { return _start.SelectedDate ?? DateTime.Today; }
            set { _start.SelectedDate = value; }
        }

        public DateTime EndDate
        {
            get { return _end.SelectedDate ?? DateTime.Today; }
        }
    }
}
