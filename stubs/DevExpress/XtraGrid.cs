/*
 * Stand-in for the DevExpress WinForms grid: GridControl shows its GridView's columns in a
 * DataGridView, with a find box over it (OptionsFind.AlwaysVisible) and a footer of column sums
 * under it (OptionsView.ShowFooter). A DataTable is shown through a DataView, so clicking a header
 * sorts it and the find box filters it; a list such as a BindingList is bound as it is, so edits
 * in the cells reach the bound objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.Data
{
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        internal readonly DataGridView Grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
        };
        internal readonly TextBox FindBox = new TextBox { Dock = DockStyle.Top, Visible = false };
        internal readonly Label Footer = new Label { Dock = DockStyle.Bottom, Height = 22, Visible = false, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };

        private BaseView _mainView;
        private object _dataSource;
        private int _updating;

        public GridControl()
        {
            Controls.Add(Grid);
            Controls.Add(FindBox);
            Controls.Add(Footer);
            FindBox.TextChanged += (s, e) => View?.ApplyFind(FindBox.Text);
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set { _mainView = value; if (value != null) value.GridControl = this; }
        }

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; Rebuild(); }
        }

        internal GridView View { get { return _mainView as GridView; } }

        public void BeginUpdate() { _updating++; }

        public void EndUpdate()
        {
            if (_updating > 0) _updating--;
            Rebuild();
        }

        /// <summary>
        /// Rebuilds the shown columns and rows from the view, unless an update is open. Only a change
        /// of data or columns does this; Control.Refresh (which Mono calls whenever Enabled changes,
        /// as it does around every modal box) only repaints, so the user's sort and widths stay.
        /// </summary>
        internal void Rebuild()
        {
            if (_updating == 0) View?.Sync();
        }

        void ISupportInitialize.BeginInit() { BeginUpdate(); }
        void ISupportInitialize.EndInit() { EndUpdate(); }

        /// <summary>Writes the columns (captions) and the rows as shown to an .xlsx file.</summary>
        public void ExportToXlsx(string path)
        {
            XlsxExport.Write(this, path);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
    }

    /// <summary>The summaries shown in the footer under one column.</summary>
    public class GridColumnSummaryItem
    {
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class GridColumnSummaryItemCollection : Collection<GridColumnSummaryItem>
    {
        public GridColumnSummaryItem Add(SummaryItemType type, string fieldName, string format)
        {
            var item = new GridColumnSummaryItem { SummaryType = type, FieldName = fieldName, DisplayFormat = format };
            Add(item);
            return item;
        }
    }

    public class GridColumn
    {
        internal GridView View { get; set; }

        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; } = -1;
        public int Width { get; set; } = 75;
        public RepositoryItem ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public GridColumnSummaryItemCollection Summary { get; } = new GridColumnSummaryItemCollection();

        /// <summary>The type of the bound field.</summary>
        public Type ColumnType
        {
            get
            {
                PropertyDescriptor bound = View?.Fields().Find(FieldName, true);
                return bound == null ? typeof(object) : Nullable.GetUnderlyingType(bound.PropertyType) ?? bound.PropertyType;
            }
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView _view;

        internal GridColumnCollection(GridView view) { _view = view; }

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn column in columns) Add(column);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = _view;
            base.InsertItem(index, item);
            _view.GridControl?.Rebuild();
        }

        protected override void SetItem(int index, GridColumn item)
        {
            item.View = _view;
            base.SetItem(index, item);
            _view.GridControl?.Rebuild();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _view.GridControl?.Rebuild();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _view.GridControl?.Rebuild();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component, ISupportInitialize
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class OptionsBehavior { public bool Editable { get; set; } = true; }
    public class OptionsFind { public bool AlwaysVisible { get; set; } }

    public class OptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;
        public bool ShowFooter { get; set; }
        /// <summary>
        /// This value is only stored, and no group panel is drawn. DevExpress shows one above the
        /// column headers while it is true.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool RowAutoHeight { get; set; }
    }

    public class GridView : BaseView
    {
        public GridView() { Columns = new GridColumnCollection(this); }

        public GridColumnCollection Columns { get; }
        public OptionsBehavior OptionsBehavior { get; } = new OptionsBehavior();
        public OptionsFind OptionsFind { get; } = new OptionsFind();
        public OptionsView OptionsView { get; } = new OptionsView();

        private DataGridView Grid { get { return GridControl.Grid; } }

        internal PropertyDescriptorCollection Fields()
        {
            object source = GridControl?.DataSource;
            return source == null ? PropertyDescriptorCollection.Empty : ListBindingHelper.GetListItemProperties(source);
        }

        /// <summary>One visible column for each field of the data source.</summary>
        public void PopulateColumns()
        {
            GridControl.BeginUpdate();
            Columns.Clear();
            int index = 0;
            foreach (PropertyDescriptor field in Fields())
            {
                Columns.Add(new GridColumn { Name = "col" + field.Name, FieldName = field.Name, Caption = field.Name, Visible = true, VisibleIndex = index++ });
            }
            GridControl.EndUpdate();
        }

        public void BestFitColumns()
        {
            Grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        internal void Sync()
        {
            DataGridView grid = Grid;
            object source = GridControl.DataSource;
            grid.DataSource = null;
            grid.Columns.Clear();
            // A column is shown when Visible is true or VisibleIndex is 0 or more. The two are not
            // kept in step, unlike DevExpress, where setting either one updates the other.
            foreach (GridColumn column in Columns.Where(c => c.Visible || c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex))
            {
                DataGridViewColumn shown = column.ColumnType == typeof(bool)
                    ? (DataGridViewColumn)new DataGridViewCheckBoxColumn()
                    : new DataGridViewTextBoxColumn { MaxInputLength = (column.ColumnEdit as RepositoryItemMemoExEdit)?.MaxLength > 0 ? ((RepositoryItemMemoExEdit)column.ColumnEdit).MaxLength : 32767 };
                shown.Name = column.FieldName;
                shown.DataPropertyName = column.FieldName;
                shown.HeaderText = column.Caption ?? column.FieldName;
                shown.Width = column.Width;
                shown.FillWeight = column.Width;
                shown.ReadOnly = !OptionsBehavior.Editable || !column.OptionsColumn.AllowEdit;
                // Header clicks sort only a DataTable shown through its DataView. A BindingList<T>
                // does not support sorting, so clicks leave it unsorted, unlike DevExpress, which
                // sorts any source.
                shown.SortMode = DataGridViewColumnSortMode.Automatic;
                shown.DefaultCellStyle.Format = column.DisplayFormat.FormatString;
                if (OptionsView.RowAutoHeight) shown.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                shown.Tag = column;
                grid.Columns.Add(shown);
            }
            grid.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            grid.AutoSizeRowsMode = OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None;
            grid.DataSource = source is DataTable table ? new DataView(table) : source;
            GridControl.FindBox.Visible = OptionsFind.AlwaysVisible;
            GridControl.Footer.Visible = OptionsView.ShowFooter;
            ApplyFind(GridControl.FindBox.Text);
        }

        /// <summary>Keeps the rows that hold the text in any shown column, then sums what is shown.</summary>
        internal void ApplyFind(string text)
        {
            // Only a DataTable source is filtered. A list source keeps all its rows while text is
            // in the find box, unlike the DevExpress find panel, which filters any source.
            if (Grid.DataSource is DataView view)
            {
                // LIKE wildcards and brackets are matched as themselves; quotes are doubled.
                string like = string.Concat((text ?? "").Trim().Select(c =>
                    "*%[]".IndexOf(c) >= 0 ? "[" + c + "]" : c == '\'' ? "''" : c.ToString()));
                view.RowFilter = like.Length == 0 ? "" : string.Join(" OR ", Grid.Columns.Cast<DataGridViewColumn>()
                    .Select(c => "Convert([" + c.DataPropertyName.Replace("]", "\\]") + "], 'System.String') LIKE '%" + like + "%'"));
            }
            UpdateFooter();
        }

        /// <summary>The footer line: each column's sums over the rows shown.</summary>
        private void UpdateFooter()
        {
            var parts = new List<string>();
            foreach (DataGridViewColumn shown in Grid.Columns)
            {
                var column = (GridColumn)shown.Tag;
                // Only Sum items reach the footer, and all of them go on one line of text. Min,
                // Max, Count, Average and Custom items are ignored, unlike DevExpress, which shows
                // each summary in a footer cell under its column.
                foreach (GridColumnSummaryItem item in column.Summary.Where(s => s.SummaryType == SummaryItemType.Sum))
                {
                    parts.Add(column.Caption + ": " + string.Format(item.DisplayFormat ?? "{0}", Sum(shown)));
                }
            }
            GridControl.Footer.Text = parts.Count == 0 ? "" : "Sum  " + string.Join("    ", parts);
        }

        /// <summary>The sum of a shown column over the rows shown.</summary>
        internal decimal Sum(DataGridViewColumn shown)
        {
            decimal sum = 0;
            foreach (DataGridViewRow row in Grid.Rows)
            {
                object value = row.Cells[shown.Index].Value;
                if (value != null && value != DBNull.Value) sum += Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            return sum;
        }

        /// <summary>Row handles are the indexes of the shown rows.</summary>
        public int GetRowHandle(int index) { return index; }

        public int FocusedRowHandle
        {
            // With no current cell this gives -1, while DevExpress gives
            // GridControl.InvalidRowHandle, which is int.MinValue.
            get { return Grid.CurrentCell?.RowIndex ?? -1; }
            set
            {
                if (value >= 0 && value < Grid.Rows.Count && Grid.Columns.Count > 0)
                    Grid.CurrentCell = Grid.Rows[value].Cells[Grid.CurrentCell?.ColumnIndex ?? 0];
            }
        }

        public GridColumn FocusedColumn
        {
            get { return Grid.CurrentCell == null ? null : (GridColumn)Grid.Columns[Grid.CurrentCell.ColumnIndex].Tag; }
            set
            {
                DataGridViewColumn shown = Grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Tag == value);
                if (shown != null && Grid.CurrentCell != null)
                    Grid.CurrentCell = Grid.Rows[Grid.CurrentCell.RowIndex].Cells[shown.Index];
            }
        }

        public object GetFocusedRow() { return Grid.CurrentRow?.DataBoundItem; }

        public void ShowEditor() { Grid.BeginEdit(true); }

        public void CloseEditor() { Grid.EndEdit(); }

        /// <summary>Hands the focused row's edits to the bound object.</summary>
        public void UpdateCurrentRow()
        {
            if (Grid.DataSource != null && Grid.BindingContext != null)
                Grid.BindingContext[Grid.DataSource].EndCurrentEdit();
        }
    }
}
