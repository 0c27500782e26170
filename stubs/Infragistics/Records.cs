// Stands in for the records, cells and presenters of the Infragistics WPF data presenter (not
// served here). A record is one data item of the grid; the user's selection is a list of cells.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// A row of a grid.
    /// </summary>
    public class Record
    {
        internal Record(DataPresenterBase dataPresenter)
        {
            DataPresenter = dataPresenter;
        }

        /// <summary>The grid the record belongs to.</summary>
        public DataPresenterBase DataPresenter { get; }

        /// <summary>Whether this is the grid's active record (at most one is).</summary>
        public bool IsActive
        {
            get { return DataPresenter.ActiveRecord == this; }
            set
            {
                if (value)
                {
                    DataPresenter.ActiveRecord = this;
                }
                else if (IsActive)
                {
                    DataPresenter.ActiveRecord = null;
                }
            }
        }

        /// <summary>
        /// Whether a cell of the record is selected. Selecting a record that is not yet selected
        /// replaces the selection with its first cell.
        /// </summary>
        public bool IsSelected
        {
            get { return DataPresenter.SelectedItems.Cells.Any(c => c.Record == this); }
            set { DataPresenter.SelectRecord(this, value); }
        }
    }

    /// <summary>
    /// A record that shows a data item.
    /// </summary>
    public class DataRecord : Record
    {
        internal DataRecord(DataPresenterBase dataPresenter, object dataItem, FieldLayout layout) : base(dataPresenter)
        {
            DataItem = dataItem;
            FieldLayout = layout;
        }

        /// <summary>The item the record shows.</summary>
        public object DataItem { get; }

        internal FieldLayout FieldLayout { get; }

        internal List<Cell> Cells { get; } = new List<Cell>();
    }

    /// <summary>
    /// One field of one record.
    /// </summary>
    public class Cell
    {
        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        /// <summary>The record of the cell.</summary>
        public DataRecord Record { get; }

        /// <summary>The field of the cell.</summary>
        public Field Field { get; }

        internal CellValuePresenter Presenter { get; set; }

        internal bool IsSelected
        {
            get { return Record.DataPresenter.SelectedItems.Cells.Contains(this); }
        }
    }

    /// <summary>
    /// The top-level records of a grid.
    /// </summary>
    public class RecordCollection : IEnumerable<Record>
    {
        internal List<Record> Items { get; } = new List<Record>();

        /// <summary>Number of records.</summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>The record at <paramref name="index"/>.</summary>
        public Record this[int index]
        {
            get { return Items[index]; }
        }

        /// <inheritdoc />
        public IEnumerator<Record> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The selected cells, in the order the user selected them; a record selected through several
    /// cells appears once per cell.
    /// </summary>
    public class SelectedCellCollection : IEnumerable<Cell>
    {
        internal List<Cell> Items { get; } = new List<Cell>();

        /// <summary>Number of selected cells.</summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>The selected cell at <paramref name="index"/>.</summary>
        public Cell this[int index]
        {
            get { return Items[index]; }
        }

        /// <inheritdoc />
        public IEnumerator<Cell> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The element that shows a record: a row of cells. Styles with this target type apply to the
    /// grid's rows.
    /// </summary>
    public class DataRecordPresenter : ContentControl
    {
        internal DataRecordPresenter(Record record, UIElement cells)
        {
            Record = record;
            Content = cells;
        }

        /// <summary>The record shown.</summary>
        public Record Record { get; }
    }

    /// <summary>
    /// The element that shows one cell's value; a selected cell is highlighted.
    /// </summary>
    public class CellValuePresenter : ContentControl
    {
        private static readonly Brush SelectedBrush = CreateSelectedBrush();

        internal CellValuePresenter(Cell cell)
        {
            Cell = cell;
            cell.Presenter = this;
            if (cell.Field.CellValuePresenterStyle != null)
            {
                Style = cell.Field.CellValuePresenterStyle;
            }
            HorizontalContentAlignment = cell.Field.HorizontalContentAlignment;
            VerticalContentAlignment = VerticalAlignment.Center;
            PreviewMouseLeftButtonDown += (s, e) => cell.Record.DataPresenter.OnCellClicked(cell, e.ClickCount);
        }

        internal Cell Cell { get; }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(RenderSize);
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, area);
            if (Cell.IsSelected)
            {
                drawingContext.DrawRectangle(SelectedBrush, null, area);
            }
        }

        private static Brush CreateSelectedBrush()
        {
            var brush = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.35 };
            brush.Freeze();
            return brush;
        }
    }
}
