// Stands in for the Excel exporter of the Infragistics WPF data presenter (not served here): it
// writes the grid's top-level records and their visible fields to an .xlsx file with MiniExcel.
using System;
using System.Collections.Generic;
using System.Linq;

using Infragistics.Documents.Excel;

using MiniExcelLibs;

namespace Infragistics.Documents.Excel
{
    /// <summary>The workbook format asked for (every format is written as .xlsx).</summary>
    public enum WorkbookFormat { Excel2007, Excel2007MacroEnabled }
}

namespace Infragistics.Windows.DataPresenter.ExcelExporter
{
    /// <summary>Options of an export.</summary>
    public class ExportOptions
    {
    }

    /// <summary>
    /// Writes a grid to a workbook.
    /// </summary>
    public class DataPresenterExcelExporter
    {
        /// <summary>
        /// Writes one row per top-level record of the grid, one column per visible field of its
        /// cells, to <paramref name="fileName"/> (replaced if there).
        /// </summary>
        public void Export(DataPresenterBase dataPresenter, string fileName, WorkbookFormat format, ExportOptions options)
        {
            var rows = dataPresenter.Records.OfType<DataRecord>().Select(record =>
            {
                var row = new Dictionary<string, object>();
                foreach (Cell cell in record.Cells)
                {
                    object value = record.DataItem.GetType().GetProperties()
                        .FirstOrDefault(p => p.Name == cell.Field.Name && p.GetIndexParameters().Length == 0)?.GetValue(record.DataItem);
                    row[cell.Field.Name] = value == null || value is string || value is DateTime || value.GetType().IsPrimitive || value is decimal
                        ? value
                        : value.ToString();
                }
                return row;
            }).ToList();
            MiniExcel.SaveAs(fileName, rows, excelType: ExcelType.XLSX, overwriteFile: true);
        }
    }
}
