using System;
using System.Windows;
using System.Windows.Controls;

namespace Beltezo.Solsabex.Client.Common
{
    /// <summary>The base of the module's editing areas.</summary>
    public class CommonEditor : UserControl { }

    /// <summary>The base of the list screens that follow the selected patient.</summary>
    public class SickWorkUserControl : UserControl { }

    /// <summary>A pager: pages count from 1; OnCurrentPageChanged is raised when the user turns the page.</summary>
    public class QueryPageNew : UserControl
    {
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        public event ChangedEventHandler OnCurrentPageChanged;

        private readonly TextBlock _info = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        private int _rows;
        private int _pages;
        private int _page;

        public QueryPageNew()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_info);
            AddButton(panel, "首页", () => 1);
            AddButton(panel, "上页", () => _page - 1);
            AddButton(panel, "下页", () => _page + 1);
            AddButton(panel, "末页", () => _pages);
            Content = panel;
            Show();
        }

        private void AddButton(Panel panel, string text, Func<int> page)
        {
            Button button = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
            button.Click += (s, e) =>
            {
                int target = page();
                if (target < 1 || target > _pages || target == _page) return;
                CurrentPage = target;
                if (OnCurrentPageChanged != null) OnCurrentPageChanged(this, EventArgs.Empty);
            };
            panel.Children.Add(button);
        }

        /// <summary>Sets the totals and the page shown.</summary>
        public void Init(int rowsCount, int pagesCount, int pageIndex)
        {
            _rows = rowsCount;
            _pages = pagesCount;
            CurrentPage = pageIndex;
        }

        /// <summary>Sets the totals, on the first page.</summary>
        public void Init(int rowsCount, int pagesCount)
        {
            Init(rowsCount, pagesCount, 1);
        }

        /// <summary>The page shown; setting it does not raise OnCurrentPageChanged.</summary>
        public int CurrentPage
        {
            get { return _page; }
            set
            {
                _page = value;
                Show();
            }
        }

        private void Show()
        {
            _info.Text = "第 " + _page + "/" + _pages + " 页  共 " + _rows + " 条";
        }
    }

    public static class TreeViewHelper
    {
        /// <summary>Expands every node of the tree (its TreeViewItems, or the containers of its items).</summary>
        public static void ExpandAll(ItemsControl tree)
        {
            foreach (object item in tree.Items)
            {
                TreeViewItem node = item as TreeViewItem ?? tree.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (node == null) continue;
                node.IsExpanded = true;
                ExpandAll(node);
            }
        }
    }
}
