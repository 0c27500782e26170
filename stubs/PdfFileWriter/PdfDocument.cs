// Stands in for PdfDocument, PaperType and UnitOfMeasure of the PdfFileWriter library: only what
// Torratra.Records.ReportGenerator calls. The document is written by PDFsharp.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace PdfFileWriter
{
    /// <summary>
    /// Paper sizes.
    /// </summary>
    public enum PaperType
    {
        /// <summary>US Letter, 8.5 x 11 inch.</summary>
        Letter
    }

    /// <summary>
    /// The unit of all positions and sizes given to the document.
    /// </summary>
    public enum UnitOfMeasure
    {
        /// <summary>Inch (72 points).</summary>
        Inch
    }

    /// <summary>
    /// A PDF file of one or more pages, written to its file by <see cref="CreateFile"/>.
    /// </summary>
    public class PdfDocument
    {
        private readonly FileStream _file;

        internal SharpDocument Document { get; } = new SharpDocument();

        /// <summary>The graphics of every page; they are closed before the file is written.</summary>
        internal List<XGraphics> Graphics { get; } = new List<XGraphics>();

        /// <summary>Points per user unit.</summary>
        internal double ScaleFactor { get; }

        internal double PageWidth { get; }

        internal double PageHeight { get; }

        /// <summary>
        /// Creates the document and opens its file; throws when the file cannot be created.
        /// </summary>
        public PdfDocument(PaperType paperType, bool landscape, UnitOfMeasure unitOfMeasure, string fileName)
        {
            ScaleFactor = 72.0;
            PageWidth = 8.5 * 72.0;
            PageHeight = 11.0 * 72.0;
            if (landscape)
            {
                PageWidth = 11.0 * 72.0;
                PageHeight = 8.5 * 72.0;
            }
            _file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Writes all pages to the file and closes it.
        /// </summary>
        public void CreateFile()
        {
            try
            {
                foreach (var graphics in Graphics)
                {
                    graphics.Dispose();
                }
                Graphics.Clear();
                Document.Save(_file, false);
            }
            finally
            {
                _file.Close();
            }
        }
    }
}
