// Stands in for PdfFont of the PdfFileWriter library: a font family and style used at any size,
// with the text measures that Barcode and PdfTable use.
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// A font of the document. Sizes are in points, measures in the document's unit.
    /// </summary>
    public class PdfFont
    {
        private static readonly XGraphics MeasureContext;

        private readonly PdfDocument _document;
        private readonly string _family;
        private readonly XFontStyleEx _style;
        private readonly Dictionary<double, XFont> _sizes = new Dictionary<double, XFont>();

        static PdfFont()
        {
            DejaVuFontResolver.Install();
            MeasureContext = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        /// <summary>
        /// Creates a font; PDFsharp always embeds the glyphs used, whatever embed says.
        /// </summary>
        public PdfFont(PdfDocument document, string fontFamilyName, FontStyle fontStyle, bool embed)
        {
            _document = document;
            _family = fontFamilyName;
            // FontStyle and XFontStyleEx share the flag values (Bold 1, Italic 2, Underline 4, Strikeout 8).
            _style = (XFontStyleEx)(int)fontStyle;
        }

        internal XFont GetFont(double fontSize)
        {
            XFont font;
            if (!_sizes.TryGetValue(fontSize, out font))
            {
                font = new XFont(_family, fontSize, _style);
                _sizes[fontSize] = font;
            }
            return font;
        }

        /// <summary>
        /// Width of the text at the given size.
        /// </summary>
        public double TextWidth(double fontSize, string text)
        {
            return MeasureContext.MeasureString(text, GetFont(fontSize)).Width / _document.ScaleFactor;
        }

        /// <summary>
        /// Distance between the baselines of two lines at the given size.
        /// </summary>
        public double LineSpacing(double fontSize)
        {
            return GetFont(fontSize).GetHeight() / _document.ScaleFactor;
        }

        /// <summary>
        /// Depth of the lowest glyph below the baseline at the given size.
        /// </summary>
        internal double Descent(double fontSize)
        {
            var metrics = GetFont(fontSize).Metrics;
            return metrics.Descent * fontSize / metrics.UnitsPerEm / _document.ScaleFactor;
        }
    }
}
