// Stands in for PdfContents of the PdfFileWriter library: text, images and charts drawn on a page.
// Positions are in the document's unit with the origin at the bottom left of the page.
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// The drawing surface of one page.
    /// </summary>
    public class PdfContents
    {
        private readonly PdfDocument _document;

        internal XGraphics Graphics { get; }

        /// <summary>
        /// Opens the contents of a page.
        /// </summary>
        public PdfContents(PdfPage page)
        {
            _document = page.Document;
            Graphics = XGraphics.FromPdfPage(page.Page);
            _document.Graphics.Add(Graphics);
        }

        /// <summary>A length or x position in the document's unit, in points.</summary>
        internal double ToPoints(double length)
        {
            return length * _document.ScaleFactor;
        }

        internal double ToPointY(double y)
        {
            return _document.PageHeight - y * _document.ScaleFactor;
        }

        /// <summary>
        /// Draws a line of text with its baseline starting at (x, y).
        /// </summary>
        public void DrawText(PdfFont font, double fontSize, double x, double y, string text)
        {
            Graphics.DrawString(text, font.GetFont(fontSize), XBrushes.Black, ToPoints(x), ToPointY(y));
        }

        /// <summary>
        /// Draws an image with its bottom left corner at (x, y), scaled to width and height.
        /// </summary>
        public void DrawImage(PdfImage image, double x, double y, double width, double height)
        {
            Graphics.DrawImage(image.Image, ToPoints(x), ToPointY(y + height), ToPoints(width), ToPoints(height));
        }

        /// <summary>
        /// Renders the chart to an image and draws it with its bottom left corner at (x, y); its
        /// size is the chart's size in pixels divided by the chart's resolution.
        /// </summary>
        public void DrawChart(PdfChart chart, double x, double y, bool disposeChart = true)
        {
            var png = new MemoryStream();
            chart.Chart.SaveImage(png, ChartImageFormat.Png);
            png.Position = 0;
            var width = chart.Chart.Width / chart.Resolution * 72.0;
            var height = chart.Chart.Height / chart.Resolution * 72.0;
            Graphics.DrawImage(XImage.FromStream(png), ToPoints(x), ToPointY(y) - height, width, height);
            if (disposeChart)
            {
                chart.Chart.Dispose();
            }
        }
    }
}
