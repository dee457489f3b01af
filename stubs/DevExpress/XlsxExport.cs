/*
 * Stand-in for DevExpress WinForms: the grid's Excel export, written with ClosedXML. The header
 * row holds the column captions; the rows follow in the order and with the filter the grid shows,
 * numbers and dates keeping the grid's display formats, then the footer's sums when it is shown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid
{
    internal static class XlsxExport
    {
        public static void Write(GridControl control, string path)
        {
            DataGridView grid = control.Grid;
            var columns = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            using (var book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.Worksheets.Add("Results");
                for (int i = 0; i < columns.Count; i++)
                {
                    sheet.Cell(1, i + 1).Value = columns[i].HeaderText;
                    sheet.Cell(1, i + 1).Style.Font.Bold = true;
                }
                int r = 2;
                foreach (DataGridViewRow row in grid.Rows)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        IXLCell cell = sheet.Cell(r, i + 1);
                        object value = row.Cells[columns[i].Index].Value;
                        string format = columns[i].DefaultCellStyle.Format;
                        if (value == null || value is DBNull) continue;
                        if (value is DateTime date)
                        {
                            cell.Value = date;
                            cell.Style.NumberFormat.Format = string.IsNullOrEmpty(format) ? "yyyy-mm-dd hh:mm" : format.Replace("MM", "mm").Replace("HH", "hh");
                        }
                        else if (value is bool flag) cell.Value = flag;
                        else if (value is IConvertible && value.GetType().IsPrimitive || value is decimal) Number(cell, value, format);
                        else cell.Value = Convert.ToString(value);
                    }
                    r++;
                }
                if (control.View?.OptionsView.ShowFooter == true)
                {
                    // The footer row: each summed column's sum over the rows shown, in the column's format.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (((GridColumn)columns[i].Tag).Summary.Any(s => s.SummaryType == SummaryItemType.Sum))
                            Number(sheet.Cell(r, i + 1), control.View.Sum(columns[i]), columns[i].DefaultCellStyle.Format);
                    }
                }
                book.SaveAs(path);
            }
        }

        private static void Number(IXLCell cell, object value, string format)
        {
            cell.Value = Convert.ToDouble(value);
            if (format == "n2") cell.Style.NumberFormat.Format = "#,##0.00";
        }
    }
}
