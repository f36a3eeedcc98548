// Stand-in for Syncfusion's SfDataGrid (a paid WPF library, not served here): the members
// IxvaTra uses, built on WPF's own DataGrid.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.NavigationDrawer")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Input")]

namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionMode { Single, Multiple }

    public record struct RowColumnIndex(int RowIndex, int ColumnIndex);

    public class SfDataGrid : DataGrid
    {
        public SfDataGrid()
        {
            IsReadOnly = true;
            SearchHelper = new SearchHelper(this);
        }

        public SearchHelper SearchHelper { get; }

        /// <summary>
        /// This stub maps Multiple to WPF's Extended mode, where further rows are added with Ctrl
        /// or Shift. In SfDataGrid, Multiple adds each clicked row without a key. SfDataGrid's None
        /// and Extended values do not exist in this stub's enum.
        /// </summary>
        public new GridSelectionMode SelectionMode
        {
            get => base.SelectionMode == DataGridSelectionMode.Single ? GridSelectionMode.Single : GridSelectionMode.Multiple;
            set => base.SelectionMode = value == GridSelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
        }

        protected override DependencyObject GetContainerForItemOverride() => new VirtualizingCellsControl();

        public void SelectAll(bool canFocus)
        {
            SelectAll();
            if (canFocus)
                Focus();
        }

        public void ScrollInView(RowColumnIndex index)
        {
            if (index.RowIndex < Items.Count)
                ScrollIntoView(Items[index.RowIndex]);
        }
    }

    /// <summary>A row of the grid, which SfDataGrid.RowStyle styles.</summary>
    public class VirtualizingCellsControl : DataGridRow
    {
        public VirtualizingCellsControl()
        {
            DefaultStyleKey = typeof(DataGridRow);
        }
    }

    public class SearchHelper(SfDataGrid grid)
    {
        /// <summary>With filtering on, Search hides the rows whose bound columns do not hold the text.</summary>
        public bool AllowFiltering { get; set; }

        public void Search(string text)
        {
            // With filtering off, this stub does nothing, whereas Syncfusion's SearchHelper still
            // highlights the matching cells.
            if (!AllowFiltering)
                return;
            var paths = grid.Columns.OfType<DataGridBoundColumn>().Select(c => (c.Binding as Binding)?.Path?.Path).Where(p => p != null).ToList();
            grid.Items.Filter = item => paths.Any(p =>
                item.GetType().GetProperty(p)?.GetValue(item)?.ToString()?.Contains(text, StringComparison.CurrentCultureIgnoreCase) == true);
        }

        public void ClearSearch() => grid.Items.Filter = null;
    }

    public class GridTextColumn : DataGridTextColumn
    {
        public string MappingName
        {
            get => (Binding as Binding)?.Path?.Path;
            set => Binding = new Binding(value) { Mode = BindingMode.OneWay, StringFormat = StringFormat };
        }

        public string HeaderText { get => Header as string; set => Header = value; }

        protected virtual string StringFormat => null;
    }

    public class GridDateTimeColumn : GridTextColumn
    {
        protected override string StringFormat => "d";
    }

    public class GridTemplateColumn : DataGridTemplateColumn
    {
        public string HeaderText { get => Header as string; set => Header = value; }
    }
}
