// Stands in for PdfTable, its cell and cell style, and BorderControl of the PdfFileWriter library:
// a table drawn row by row on a page, centred across the page.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// Which border lines a table draws.
    /// </summary>
    public enum BorderControl
    {
        /// <summary>The frame and the lines between rows and columns.</summary>
        Both
    }

    /// <summary>
    /// How the cells of a table are drawn.
    /// </summary>
    public class PdfTableStyle
    {
        /// <summary>Position of the text in the cell.</summary>
        public ContentAlignment Alignment { get; set; } = ContentAlignment.TopLeft;

        /// <summary>Fill of the cell; Color.Empty leaves it unfilled.</summary>
        public Color BackgroundColor { get; set; } = Color.Empty;
    }

    /// <summary>
    /// A cell of the row being built.
    /// </summary>
    public class PdfTableCell
    {
        /// <summary>The value shown as text; emptied when the row is drawn.</summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// A table: set the columns, then fill Cell and call DrawRow for each row, and Close at the end.
    /// </summary>
    public class PdfTable
    {
        private readonly PdfContents _contents;
        private readonly PdfFont _font;
        private readonly double _fontSize;
        private readonly double _pageWidth;
        private double[] _columnWidths = new double[0];

        /// <summary>Top of the next row, in the document's unit from the bottom of the page.</summary>
        public double RowTopPosition { get; set; }

        /// <summary>Height of the last row drawn.</summary>
        public double RowHeight { get; private set; }

        /// <summary>The cells of the row being built, one per column.</summary>
        public PdfTableCell[] Cell { get; private set; } = new PdfTableCell[0];

        /// <summary>Style of every cell.</summary>
        public PdfTableStyle DefaultCellStyle { get; } = new PdfTableStyle();

        /// <summary>Colour of the border lines.</summary>
        public Color BorderLineColor { get; set; } = Color.Black;

        /// <summary>Which border lines are drawn.</summary>
        public BorderControl BorderLineControl { get; set; } = BorderControl.Both;

        /// <summary>Width of the border lines, in the document's unit.</summary>
        public double BorderLineWidth { get; set; } = 0.01;

        /// <summary>
        /// Creates a table on a page, its text in the given font and size (points).
        /// </summary>
        public PdfTable(PdfPage page, PdfContents contents, PdfFont font, double fontSize)
        {
            _contents = contents;
            _font = font;
            _fontSize = fontSize;
            _pageWidth = page.Document.PageWidth / page.Document.ScaleFactor;
        }

        /// <summary>
        /// Sets the number of columns and their widths in the document's unit.
        /// </summary>
        public void SetColumnWidth(double[] columnWidths)
        {
            _columnWidths = columnWidths;
            Cell = columnWidths.Select(width => new PdfTableCell()).ToArray();
        }

        /// <summary>
        /// Draws the row of the current cell values below the previous row, wrapping text that is
        /// wider than its column; the row is as high as its longest cell.
        /// </summary>
        public void DrawRow()
        {
            var lineSpacing = _font.LineSpacing(_fontSize);
            var padding = 0.25 * lineSpacing;
            var lines = Cell.Select((cell, i) => Wrap(cell.Value?.ToString() ?? "", _columnWidths[i] - 2 * padding)).ToList();
            RowHeight = lines.Max(cellLines => cellLines.Count) * lineSpacing + 2 * padding;
            var top = RowTopPosition;
            var bottom = top - RowHeight;
            var style = DefaultCellStyle;
            var pen = BorderPen();
            var graphics = _contents.Graphics;

            var left = TableLeft();
            for (int i = 0; i < Cell.Length; i++)
            {
                var width = _columnWidths[i];
                if (!style.BackgroundColor.IsEmpty)
                {
                    graphics.DrawRectangle(new XSolidBrush(ToXColor(style.BackgroundColor)), _contents.ToPoints(left),
                        _contents.ToPointY(top), _contents.ToPoints(width), _contents.ToPoints(RowHeight));
                }

                var blockHeight = lines[i].Count * lineSpacing;
                var blockTop = top - padding;
                if (Has(style.Alignment, ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight))
                {
                    blockTop = top - (RowHeight - blockHeight) / 2;
                }
                else if (Has(style.Alignment, ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight))
                {
                    blockTop = bottom + padding + blockHeight;
                }
                for (int line = 0; line < lines[i].Count; line++)
                {
                    var text = lines[i][line];
                    var x = left + padding;
                    if (Has(style.Alignment, ContentAlignment.TopCenter, ContentAlignment.MiddleCenter, ContentAlignment.BottomCenter))
                    {
                        x = left + (width - _font.TextWidth(_fontSize, text)) / 2;
                    }
                    else if (Has(style.Alignment, ContentAlignment.TopRight, ContentAlignment.MiddleRight, ContentAlignment.BottomRight))
                    {
                        x = left + width - padding - _font.TextWidth(_fontSize, text);
                    }
                    var baseline = blockTop - (line + 1) * lineSpacing + _font.Descent(_fontSize);
                    _contents.DrawText(_font, _fontSize, x, baseline, text);
                }

                graphics.DrawLine(pen, _contents.ToPoints(left), _contents.ToPointY(top), _contents.ToPoints(left), _contents.ToPointY(bottom));
                left += width;
                Cell[i].Value = null;
            }
            graphics.DrawLine(pen, _contents.ToPoints(left), _contents.ToPointY(top), _contents.ToPoints(left), _contents.ToPointY(bottom));
            graphics.DrawLine(pen, _contents.ToPoints(TableLeft()), _contents.ToPointY(top), _contents.ToPoints(left), _contents.ToPointY(top));
            RowTopPosition = bottom;
        }

        /// <summary>
        /// Ends the table with the line under its last row.
        /// </summary>
        public void Close()
        {
            var left = TableLeft();
            _contents.Graphics.DrawLine(BorderPen(), _contents.ToPoints(left), _contents.ToPointY(RowTopPosition),
                _contents.ToPoints(left + _columnWidths.Sum()), _contents.ToPointY(RowTopPosition));
        }

        private double TableLeft()
        {
            return (_pageWidth - _columnWidths.Sum()) / 2;
        }

        private XPen BorderPen()
        {
            return new XPen(ToXColor(BorderLineColor), _contents.ToPoints(BorderLineWidth));
        }

        private static bool Has(ContentAlignment alignment, params ContentAlignment[] values)
        {
            return values.Contains(alignment);
        }

        private static XColor ToXColor(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Breaks text into lines no wider than width: at spaces, and inside words that alone are
        /// wider.
        /// </summary>
        private List<string> Wrap(string text, double width)
        {
            var lines = new List<string>();
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (_font.TextWidth(_fontSize, candidate) <= width)
                {
                    line = candidate;
                    continue;
                }
                if (line.Length > 0)
                {
                    lines.Add(line);
                }
                line = word;
                while (line.Length > 1 && _font.TextWidth(_fontSize, line) > width)
                {
                    var fit = line.Length - 1;
                    while (fit > 1 && _font.TextWidth(_fontSize, line.Substring(0, fit)) > width)
                    {
                        fit--;
                    }
                    lines.Add(line.Substring(0, fit));
                    line = line.Substring(fit);
                }
            }
            lines.Add(line);
            return lines;
        }
    }
}
