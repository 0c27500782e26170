// Stands in for PdfPage of the PdfFileWriter library: a page added to the document.
using PdfSharp.Drawing;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace PdfFileWriter
{
    /// <summary>
    /// A page of the document, of the document's paper size.
    /// </summary>
    public class PdfPage
    {
        internal PdfDocument Document { get; }

        internal SharpPage Page { get; }

        /// <summary>
        /// Adds a new page at the end of the document.
        /// </summary>
        public PdfPage(PdfDocument document)
        {
            Document = document;
            Page = document.Document.AddPage();
            Page.Width = XUnit.FromPoint(document.PageWidth);
            Page.Height = XUnit.FromPoint(document.PageHeight);
        }
    }
}
