// Stands in for PdfChart and FontSizeUnit of the PdfFileWriter library: an MS Chart that is drawn
// into the document as an image.
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace PdfFileWriter
{
    /// <summary>
    /// Units of a chart font size.
    /// </summary>
    public enum FontSizeUnit
    {
        /// <summary>Inch.</summary>
        Inch
    }

    /// <summary>
    /// An MS Chart of the document.
    /// </summary>
    public class PdfChart
    {
        internal Chart Chart { get; }

        /// <summary>Pixels per inch of the chart.</summary>
        internal double Resolution { get; }

        /// <summary>
        /// Creates an MS Chart of the given size in the document's unit at the given pixels per inch.
        /// </summary>
        public static Chart CreateChart(PdfDocument document, double width, double height, double resolution)
        {
            var inch = document.ScaleFactor / 72.0;
            var chart = new Chart();
            chart.RenderingDpiX = resolution;
            chart.RenderingDpiY = resolution;
            chart.Width = (int)(width * inch * resolution + 0.5);
            chart.Height = (int)(height * inch * resolution + 0.5);
            return chart;
        }

        /// <summary>
        /// Wraps a chart; a resolution of 0 takes the chart's own.
        /// </summary>
        public PdfChart(PdfDocument document, Chart chart, double resolution)
        {
            Chart = chart;
            Resolution = resolution != 0 ? resolution : chart.RenderingDpiX;
        }

        /// <summary>
        /// A font for the chart whose size is given in inches, in pixels of the chart's resolution.
        /// </summary>
        public Font CreateFont(string fontFamilyName, FontStyle fontStyle, double fontSize, FontSizeUnit unit)
        {
            return new Font(fontFamilyName, (float)(fontSize * Resolution), fontStyle, GraphicsUnit.Pixel);
        }
    }
}
