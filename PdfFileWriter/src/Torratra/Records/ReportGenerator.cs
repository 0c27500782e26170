using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using PdfFileWriter;
using System.Reflection;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Drawing2D;
using Font = System.Drawing.Font;

namespace Torratra.Records
{
    /// <summary>
    /// Builds one letter-size PDF per call; all layout state lives in instance fields, so one
    /// instance must not run two reports at once.
    /// </summary>
    public class ReportGenerator
    {
        private PdfDocument _currentDocument;
        private PdfPage _currentPage;
        private PdfContents _currentContents;
        private SpectrumItem _currentSpectrumItem;
        
        /// <summary>
        /// Chooses which embedded logo resource is loaded for every report: the product flag that
        /// App sets in GlobalParams.
        /// </summary>
        public static bool IsVelvivel => GlobalParams.IsVelvivel; //if Velvivel, then an alt header will be used.

        #region Chart/Table Constants

        //Headers & Footers
        private const double PageWidth = 8.5; // Letter paper size is 8.5x11in.
        private const double PageHeight = 11; // Letter paper size is 8.5x11in.
        private const double Margin = 0.75; // Left and right margin.
        private const double HeaderHeight = 0.75; // Size of the Header.
        private const double FooterHeight = 0.5; // Size of the Footer.

        //Body Constants
        private const double DispWidth = 7; //Dispay area width.
        private const double DispHeight = 9.75; //Display area height.
        /// <summary>
        /// Display area top, used as the starting RemainingPageRoom: 11 in page height minus the
        /// 0.75 in header gives 10.25.
        /// </summary>
        private const double TopHeight = 10.25; //Display area top height.
        //Table Constants
        private const double AreaWidth = 3.5; // PDF Table width    
        private const double AreaHeight = 3.25; // PDF Height with room for header
        //Chart constants
        private const double ChartWidth = 7; // PDF chart width    
        private const double ChartHeight = 4; // PDF chart height    
        
        #endregion //chart/table consts

        /// <summary>
        /// Common range of sample and first correlation from GetCommonRange; the last value is
        /// exclusive when a correlation exists, hence the "- 1" in the Spectral Range row.
        /// </summary>
        private int _currentFirstWavenumber;
        private int _currentLastWavenumber;
        /// <summary>
        /// Set when a zero-filled placeholder correlation was added; it keeps the library series
        /// off the chart.
        /// </summary>
        private bool _noCorrelation; //if no correlation was performed on the _currentspectrumitem
        /// <summary>
        /// Replaced on every page; the previous Bitmap is never disposed here.
        /// </summary>
        private Bitmap CurrentLogo { get; set; } // Logo to display on active page.

        //Overall space left on the page. In inches.
        private double RemainingPageRoom { get; set; }
        //Chart Locations
        private double ChartLocationX { get; set; }
        private double ChartLocationY { get; set; }
        //Table locations.
        private double TableLocationX { get; set; }
        private double TableLocationY { get; set; }
        //Logo Locations
        private double LogoLocationX { get; set; }
        private double LogoLocationY { get; set; }

        #region NonStatic Methods

        /// <summary>
        /// Create a PDF report of a single item.
        /// </summary>
        /// <param name="spectrumItem">The spectrum item to be reported on.</param>
        /// <param name="filePath">Where to save the final PDF report?</param>
        /// <param name="signatures">Signatures listed after the report, if any.</param>
        public void PdfReport(SpectrumItem spectrumItem, string filePath, List<SignatureAdapter> signatures = null)
        {
            // A null item or an empty path yields no file at all rather than an error.
            if(spectrumItem == null || String.IsNullOrEmpty(filePath)) return;
            _currentSpectrumItem = spectrumItem;
            
            var failedDocCreation = false;
            _noCorrelation = false;
            //Create the document and check if it succeeded
            try
            {
                // The constructor opens the output path; any failure here ends the report
                // silently, with no page and no file.
                _currentDocument = new PdfDocument(PaperType.Letter, false, UnitOfMeasure.Inch, filePath);
            }
            catch (Exception)
            {
                //Issue creating the document.
                failedDocCreation = true;
            }
            if (failedDocCreation) return;
            //If succeeded, create a page and contents in document
            _currentPage = new PdfPage(_currentDocument);

            _currentContents = new PdfContents(_currentPage);
            //Get a bold arialfont for use in headers, write later
            var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Bold, true);
            //Get the image from the embedded resources:
            var assembly = Assembly.GetEntryAssembly();
            // Resource names are resolved against the entry assembly, so a host executable without
            // these resources gets a null stream and the page is drawn without a logo.
            var stream = IsVelvivel ? assembly.GetManifestResourceStream("Peak.Images.NIRS.jpg")
                : assembly.GetManifestResourceStream("Peak.Images.torratra_logo_f.jpg");

            if (stream != null)
            {
                // Copied into a Bitmap so the image no longer depends on the stream; the stream
                // itself is never closed.
                CurrentLogo = new Bitmap(Image.FromStream(stream));
                CreateImage();
            }

            //Start writing on the page at the top left corner. Top left corner is 0, 10.25. remaining page room is write now equal to 10.25" of height

            RemainingPageRoom = TopHeight;

            // PDF y grows upward, so RemainingPageRoom is the y of the next line and shrinks as
            // content is added.
            _currentContents.DrawText(arialFont, 14, 1, RemainingPageRoom, "Identification Report");
            RemainingPageRoom -= 0.5; //give space for the heading.

            // The tables and chart read Correlations[0] without checks, so an item with no matches
            // gets a placeholder of equal length and start, which is removed again after the file
            // is written.
            var crToggled = false; //create a correlation if one is missing.
            PdfChart chart;

            if (!(_currentSpectrumItem.Correlations.Count > 0))
            {
                _noCorrelation = true;
                var tempCorrelation = new CorrelationItem();
                tempCorrelation.Name = "N/A";
                tempCorrelation.SourceLibrary = "N/A";
                tempCorrelation.MatchScore = 0;
                var tCount = _currentSpectrumItem.IntensitiesCount;
                tempCorrelation.Intensities = new List<float>(tCount);
                for (int x = 0; x < tCount; x++)
                {
                    tempCorrelation.Intensities.Add(0);
                }
                tempCorrelation.FirstWavenumber = _currentSpectrumItem.FirstWavenumber;
                _currentSpectrumItem.Correlations.Add(tempCorrelation);
                // The placeholder spans the same points from the same start, so CreateChart takes
                // its aligned branch.
                crToggled = true;
            }

            //This will set the _currentFirstWavenumber and _currentLastWavenumber to the first and last values for the commonly shared spectrum.
            GetCommonRange(spectrumItem, 0, out _currentFirstWavenumber, out _currentLastWavenumber); 

            //Create first table.
            CreateTable();
            //Create 2nd table.
            CreateTable2();
            //Create chart.
            chart = CreateChart();
            //chart and table vertical lines are aligned.
            ChartLocationX = 0.75; //same as table.X

            //Draw the chart on the page.
            //Vertical location is the remaining page room minus the chart height and a 0.25" gap.
            _currentContents.DrawChart(chart, ChartLocationX, RemainingPageRoom - ChartHeight - 0.25, true);
            //Remaining space is the height of the chart.
            RemainingPageRoom = (RemainingPageRoom - (ChartHeight)) - 0.75;
            //Signature fields:
            _currentContents.DrawText(arialFont, 10, 1, RemainingPageRoom, "User");
            // Text starts at x = 2 in so the underline follows the label written at x = 1 in.
            _currentContents.DrawText(arialFont, 10, 2, RemainingPageRoom, ":_____________________________________________");
            RemainingPageRoom -= 0.5;
            _currentContents.DrawText(arialFont, 10, 1, RemainingPageRoom, "Approved By");
            _currentContents.DrawText(arialFont, 10, 2, RemainingPageRoom, ":_____________________________________________");
            RemainingPageRoom -= 0.5;
            // Drawn at a fixed 0.25 in from the bottom, independent of RemainingPageRoom; the time
            // uses the current culture.
            _currentContents.DrawText(arialFont, 7, 0.75, 0.25, "Report Created: " + DateTime.Now);
            if (_sampleRows != null)
            {
                DrawTable("Identification Report", new[] { 1.5, 5.5 }, null, _sampleRows, TableFontSize);
            }
            DrawSignatures("Identification Report", signatures);

            //Commit the file to this pre-planned format
            _currentDocument.CreateFile();
            //If correlations was toggled this run... remove the blank we added into the SpectrumItem
            //We dont want this blank item to be kept on 
            if (crToggled)
            {
                // Clear works only because the placeholder was the sole entry in an empty list.
                _currentSpectrumItem.Correlations.Clear();
            }
        }

        #region Compliance Reports
        private const string _logger = "Torratra.Records.ReportGenerator";
        /// <summary>
        /// Lowest top of a table row: a row that would reach below it goes on the next page, so
        /// the footer stays clear.
        /// </summary>
        private const double BottomRoom = 0.75;
        private const double TableFontSize = 9;

        /// <summary>
        /// Rows of a compliance sample that PdfReport draws below its chart; set only while
        /// PdfM3SampleReport runs.
        /// </summary>
        private List<List<string>> _sampleRows;

        /// <summary>
        /// Create a PDF report of a compliance sample: the identification report of its spectrum
        /// and best matches, its sample data and its signatures.
        /// </summary>
        public void PdfM3SampleReport(Sample sample, string filePath, List<SignatureAdapter> signatures)
        {
            if (sample == null || String.IsNullOrEmpty(filePath)) return;
            var item = sample.ToSpectrumItem();
            // Only matches with a spectrum can be drawn; without one the report shows N/A.
            foreach (var result in sample.Results.Where(r => r.Intensities != null && r.Intensities.Count > 0))
            {
                item.Correlations.Add(new CorrelationItem
                {
                    Name = result.Name,
                    SourceLibrary = result.SourceLibraryName,
                    MatchScore = result.ResultScore,
                    FirstWavenumber = result.FirstWavenumber,
                    Intensities = new List<float>(result.Intensities)
                });
            }

            _sampleRows = new List<List<string>>
            {
                Row("Sample Version", sample.Version.ToString()),
                Row("Lot ID", sample.SampleMetaData?.LotId),
                Row("Operating Procedure", sample.OperatingProcedure == null ? "" : sample.OperatingProcedure.Name + " (" + sample.OperatingProcedure.Version + ")"),
                Row("Result", ResultText(sample))
            };
            try
            {
                PdfReport(item, filePath, signatures);
            }
            finally
            {
                _sampleRows = null;
            }
        }

        /// <summary>
        /// Create a PDF summary of several compliance samples, one table row each.
        /// </summary>
        public void PDFMultiSampleReport(string filePath, List<SampleAdapter> samples)
        {
            const string title = "Summary Report";
            if (samples == null || !StartDocument(filePath, title)) return;

            DrawTable(title, new[] { 1.4, 1.3, 0.9, 1.3, 1.4, 0.7 }, Row("Sample", "Acquired", "Lot ID", "Operating Procedure", "Result", "Signature Level"),
                samples.Select(s => Row(s.Name, s.DateTime.ToString(CultureInfo.InvariantCulture), s.Sample.SampleMetaData?.LotId,
                    s.Sample.OperatingProcedure?.Name, ResultText(s.Sample), s.SignatureLevel.ToString())), TableFontSize);
            DrawSignatureLines(title);
            _currentDocument.CreateFile();
        }

        /// <summary>
        /// Create a PDF report of an operating procedure with its signatures, for the given user.
        /// </summary>
        public void PdfOperatingProcedureReport(OperatingProcedure op, string filePath, User user, List<SignatureAdapter> signatures)
        {
            const string title = "Operating Procedure Report";
            if (op == null || !StartDocument(filePath, title)) return;

            var method = op.AcquisitionMethod ?? new AcquisitionMethod();
            var rows = new List<List<string>>
            {
                Row("Name", op.Name),
                Row("Version", op.Version.ToString()),
                Row("Description", op.Description),
                Row("Enabled", op.Enabled.ToString()),
                Row("Created", op.ComplianceMetaData == null ? "" : new GlobalDateTime(op.ComplianceMetaData.Created).ToString()),
                Row("Last Modified", op.ComplianceMetaData == null ? "" : new GlobalDateTime(op.ComplianceMetaData.LastModified).ToString()),
                Row("Author", op.ComplianceMetaData?.Author?.FullName),
                Row("Integration Time", String.Format("{0:0.00}", method.IntegrationTime) + " [s]"),
                Row("Auto Integration", method.AutoIntegration.ToString()),
                Row("Laser Power", method.LaserPower.ToString()),
                Row("Averages", method.InternalAverages.ToString()),
                Row("Calibrated", method.Calibrated.ToString()),
                Row("Reference", method.Reference.ToString()),
                Row("Smart Tip", AttachmentTipTypesHelper.AsString((AttachmentTipTypes)method.SmartTip)),
                Row("Baseline", (op.PostProcessing?.Baseline ?? false).ToString()),
                Row("Smoothing", (op.PostProcessing?.Smooth ?? false).ToString()),
                Row("Identification", op.Identification?.Libraries == null ? "None"
                    : String.Join(", ", op.Identification.Libraries.Select(l => l.Name + " (" + l.Version + ")")) + String.Format("; threshold {0:0.00}", op.Identification.Threshold)),
                Row("Verification", op.Verification == null ? "None"
                    : op.Verification.TrainingSetName + " (" + op.Verification.Version + ")" + String.Format("; confidence {0:0} %", (1.0 - Math.Round(op.Verification.ConfidenceInterval, 2)) * 100)),
                Row("Report By", user == null ? "" : user.FullName + " (" + user.UserName + ")")
            };
            DrawTable(title, new[] { 1.5, 5.5 }, null, rows, TableFontSize);
            DrawSignatures(title, signatures);
            DrawSignatureLines(title);
            _currentDocument.CreateFile();
        }

        /// <summary>
        /// Create a PDF archive of the audit trail: one row per event with its seven columns
        /// (type, action, created, user id, full name, device serial number, details).
        /// </summary>
        public void PDFAuditTrailArchive(string filePath, List<List<string>> events)
        {
            const string title = "Audit Trail Archive";
            if (events == null || !StartDocument(filePath, title)) return;

            DrawTable(title, new[] { 0.8, 1.0, 1.0, 0.9, 0.9, 0.7, 1.7 }, Row("Type", "Action", "Created", "User", "Full Name", "Serial Number", "Details"), events, 7);
            DrawSignatureLines(title);
            _currentDocument.CreateFile();
        }

        private static List<string> Row(params string[] cells)
        {
            return cells.ToList();
        }

        /// <summary>
        /// Best match with its score, and the verification p-value when there is one.
        /// </summary>
        private static string ResultText(Sample sample)
        {
            var best = sample.Results?.FirstOrDefault();
            var text = best == null ? "" : String.Format("{0} ({1:0.00})", best.Name, best.ResultScore);
            return sample.PValueResult == null ? text : (text + String.Format(" P-Value {0:0.000}", sample.PValueResult)).Trim();
        }

        /// <summary>
        /// Creates the document and its first page; false when the file cannot be created.
        /// </summary>
        private bool StartDocument(string filePath, string title)
        {
            if (String.IsNullOrEmpty(filePath)) return false;
            try
            {
                _currentDocument = new PdfDocument(PaperType.Letter, false, UnitOfMeasure.Inch, filePath);
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "StartDocument", ex);
                return false;
            }
            NewPage(title);
            return true;
        }

        /// <summary>
        /// Starts a page with the logo, the title and the footer, and writing below the title.
        /// </summary>
        private void NewPage(string title)
        {
            _currentPage = new PdfPage(_currentDocument);
            _currentContents = new PdfContents(_currentPage);
            var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Bold, true);
            var assembly = Assembly.GetEntryAssembly();
            var stream = assembly == null ? null : IsVelvivel ? assembly.GetManifestResourceStream("Peak.Images.NIRS.jpg")
                : assembly.GetManifestResourceStream("Peak.Images.torratra_logo_f.jpg");
            if (stream != null)
            {
                CurrentLogo = new Bitmap(Image.FromStream(stream));
                CreateImage();
            }

            RemainingPageRoom = TopHeight;
            _currentContents.DrawText(arialFont, 14, 1, RemainingPageRoom, title);
            RemainingPageRoom -= 0.5;
            _currentContents.DrawText(arialFont, 7, 0.75, 0.25, "Report Created: " + DateTime.Now);
        }

        /// <summary>
        /// Draws the rows as a table below RemainingPageRoom, under the header row when one is
        /// given; a row that does not fit above the footer starts a new page, header again.
        /// </summary>
        private void DrawTable(string title, double[] columnWidths, List<string> header, IEnumerable<List<string>> rows, double fontSize)
        {
            var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Regular, true);
            RemainingPageRoom -= 0.25;
            var pdfTable = StartTable(arialFont, fontSize, columnWidths, header);
            foreach (var row in rows)
            {
                if (RemainingPageRoom - RowHeightNeeded(arialFont, fontSize, columnWidths, row) < BottomRoom)
                {
                    pdfTable.Close();
                    NewPage(title);
                    pdfTable = StartTable(arialFont, fontSize, columnWidths, header);
                }
                DrawRow(pdfTable, row);
            }
            pdfTable.Close();
        }

        private PdfTable StartTable(PdfFont font, double fontSize, double[] columnWidths, List<string> header)
        {
            var pdfTable = new PdfTable(_currentPage, _currentContents, font, fontSize);
            pdfTable.RowTopPosition = RemainingPageRoom;
            pdfTable.SetColumnWidth(columnWidths);
            pdfTable.BorderLineColor = Color.Black;
            pdfTable.BorderLineControl = BorderControl.Both;
            pdfTable.BorderLineWidth = 0.01; // 0.01 inch = about 0.25pt
            pdfTable.DefaultCellStyle.Alignment = ContentAlignment.BottomLeft;
            pdfTable.DefaultCellStyle.BackgroundColor = Color.White;
            if (header != null)
            {
                DrawRow(pdfTable, header);
            }
            return pdfTable;
        }

        private void DrawRow(PdfTable pdfTable, List<string> cells)
        {
            for (int i = 0; i < cells.Count && i < pdfTable.Cell.Length; i++)
            {
                pdfTable.Cell[i].Value = cells[i];
            }
            pdfTable.DrawRow();
            RemainingPageRoom -= pdfTable.RowHeight;
        }

        /// <summary>
        /// A generous estimate of a row's height: each cell's text laid into three quarters of
        /// its column, since the table wraps at spaces, plus one line of padding.
        /// </summary>
        private static double RowHeightNeeded(PdfFont font, double fontSize, double[] columnWidths, List<string> cells)
        {
            double lines = 1;
            for (int i = 0; i < cells.Count && i < columnWidths.Length; i++)
            {
                lines = Math.Max(lines, Math.Ceiling(font.TextWidth(fontSize, cells[i] ?? "") / (columnWidths[i] * 0.75)));
            }
            return (lines + 1) * font.LineSpacing(fontSize);
        }

        /// <summary>
        /// The signatures as a table: level, signer, date, reason and comment.
        /// </summary>
        private void DrawSignatures(string title, List<SignatureAdapter> signatures)
        {
            if (signatures == null || !signatures.Any()) return;
            DrawTable(title, new[] { 0.6, 1.3, 1.5, 1.6, 2.0 }, Row("Level", "Signed By", "Date", "Reason", "Comment"),
                signatures.Select(s => Row(s.Level.ToString(), s.UserName, s.DateTime, s.Reason, s.Comment)), TableFontSize);
        }

        /// <summary>
        /// The User and Approved By lines, on a new page when they do not fit.
        /// </summary>
        private void DrawSignatureLines(string title)
        {
            if (RemainingPageRoom - 1.25 < BottomRoom)
            {
                NewPage(title);
            }
            var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Bold, true);
            RemainingPageRoom -= 0.5;
            _currentContents.DrawText(arialFont, 10, 1, RemainingPageRoom, "User");
            _currentContents.DrawText(arialFont, 10, 2, RemainingPageRoom, ":_____________________________________________");
            RemainingPageRoom -= 0.5;
            _currentContents.DrawText(arialFont, 10, 1, RemainingPageRoom, "Approved By");
            _currentContents.DrawText(arialFont, 10, 2, RemainingPageRoom, ":_____________________________________________");
            RemainingPageRoom -= 0.5;
        }
        #endregion //compliance reports

        #region Depricated PDF Report Multi
        /// <summary>
        /// Create a PDF report of multiple items in the provided list.
        /// </summary>
        /// <param name="listOfItems">The items to be reported in order.</param>
        /// <param name="filePath">Where to save the final PDF report?</param>
        public void PdfMultiReport(List<SpectrumItem> listOfItems, string filePath)
        {
            //All images must be of resolution 300dpi! Will result in an error otherwise!!!

            var failedDocCreation = false;
            // Reset again for each item inside the loop below.
            _noCorrelation = false;

            //Create the document and check if it succeeded
            try
            {
                _currentDocument = new PdfDocument(PaperType.Letter, false, UnitOfMeasure.Inch, filePath);
            }
            catch (Exception)
            {
                //Issue creating the document.
                failedDocCreation = true;
            }
            // Nothing is written if the document cannot be created; an empty list still writes a
            // file with no pages.
            if (failedDocCreation) return;

            // One page per item, each laid out exactly like PdfReport.
            foreach (var v in listOfItems)
            {

                _currentSpectrumItem = v;
                _noCorrelation = false;
                //If succeeded, create a page and contents on this page.
                _currentPage = new PdfPage(_currentDocument);

                _currentContents = new PdfContents(_currentPage);
                //Get a bold arialfont for use in headers, write later
                var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Bold, true);
                //Get the image from the embedded resources:
                var assembly = Assembly.GetEntryAssembly();
                var stream = IsVelvivel ? assembly.GetManifestResourceStream("Peak.Images.NIRS.jpg")
                    : assembly.GetManifestResourceStream("Peak.Images.torratra_logo_f.jpg");
                if (stream != null)
                {
                    CurrentLogo = new Bitmap(Image.FromStream(stream));
                    CreateImage();
                }

                //Start writing on the page at the top left corner. Top left corner is 0, 10.25. remaining page room is write now equal to 10.25" of height

                RemainingPageRoom = TopHeight;

                _currentContents.DrawText(arialFont, 14, 1, RemainingPageRoom, "Identification Report");
                RemainingPageRoom -= 0.5; //give space for the heading.

                var crToggled = false; //create a correlation if one is missing.
                PdfChart chart;

                if (!(_currentSpectrumItem.Correlations.Count > 0))
                {
                    _noCorrelation = true;
                    var tempCorrelation = new CorrelationItem();
                    tempCorrelation.Name = "N/A";
                    tempCorrelation.SourceLibrary = "N/A";
                    tempCorrelation.MatchScore = 0;
                    var tCount = _currentSpectrumItem.IntensitiesCount;
                    tempCorrelation.Intensities = new List<float>(tCount);
                    for (int x = 0; x < tCount; x++)
                    {
                        tempCorrelation.Intensities.Add(0);
                    }
                    tempCorrelation.FirstWavenumber = _currentSpectrumItem.FirstWavenumber;
                    _currentSpectrumItem.Correlations.Add(tempCorrelation);
                    crToggled = true;
                }

                //This will set the _currentFirstWavenumber and _currentLastWavenumber to the first and last values for the commonly shared spectrum.
                GetCommonRange(_currentSpectrumItem, 0, out _currentFirstWavenumber, out _currentLastWavenumber);

                //Create first table.
                CreateTable();
                //Create 2nd table.
                CreateTable2();
                //Create chart.
                chart = CreateChart();
                //chart and table vertical lines are aligned.
                ChartLocationX = 0.75; //same as table.X

                //Draw the chart on the page.
                //Vertical location is the remaining page room minus the chart height and a 0.25" gap.
                _currentContents.DrawChart(chart, ChartLocationX, RemainingPageRoom - ChartHeight - 0.25, true);
                //Remaining space is the height of the chart.
                RemainingPageRoom = (RemainingPageRoom - (ChartHeight)) - 0.75;
                //Signature fields:
                _currentContents.DrawText(arialFont, 10, 1, RemainingPageRoom, "User");
                _currentContents.DrawText(arialFont, 10, 2, RemainingPageRoom, ":_____________________________________________");
                RemainingPageRoom -= 0.5;
                _currentContents.DrawText(arialFont, 10, 1, RemainingPageRoom, "Approved By");
                _currentContents.DrawText(arialFont, 10, 2, RemainingPageRoom, ":_____________________________________________");
                RemainingPageRoom -= 0.5;
                _currentContents.DrawText(arialFont, 7, 0.75, 0.25, "Report Created: " + DateTime.Now);

                //If correlations was toggled this run... remove the blank we added into the SpectrumItem
                //We dont want this blank item to be kept on 
                if (crToggled)
                {
                    // Placeholders are removed before CreateFile, which is safe because the chart
                    // and tables have already been drawn into the page contents.
                    _currentSpectrumItem.Correlations.Clear();
                }
            }


            //Commit the file to this pre-planned format
            _currentDocument.CreateFile();
            

        }

        private void PdfReportSingle()
        {
            
        }
        #endregion //multipdf Depricated

        #region Chart Related
        /// <summary>
        /// correlationIndex is used only for the bounds check; the range always comes from
        /// Correlations[0].
        /// </summary>
        private void GetCommonRange(SpectrumItem spectrumItem, int correlationIndex, out int firstWavenumber, out int lastWavenumber)
        {
            var item = spectrumItem;
            if (correlationIndex >= 0 && correlationIndex < spectrumItem.Correlations.Count)
            {
                var correlation = item.Correlations[0 /*Always set it to the first correlation. The one with the highest match score.*/];
                // The start is the larger of the two first wavenumbers, e.g. sample 400 and
                // library 350 give 400.
                firstWavenumber =
                    item.FirstWavenumber > correlation.FirstWavenumber
                        ? item.FirstWavenumber
                        : correlation.FirstWavenumber;
                // The end is the smaller exclusive end, e.g. 400+1600 = 2000 and 350+1700 = 2050
                // give 2000, so length = 1600.
                lastWavenumber =
                    item.FirstWavenumber + item.IntensitiesCount < correlation.FirstWavenumber + correlation.IntensitiesCount
                        ? item.FirstWavenumber + item.IntensitiesCount
                        : correlation.FirstWavenumber + correlation.IntensitiesCount;
            }
            else
            {
                firstWavenumber = item.FirstWavenumber;
                // Without a correlation the end is inclusive (one less than the exclusive end used
                // above).
                lastWavenumber = item.FirstWavenumber + item.IntensitiesCount - 1;
            }
        }

        /// <summary>
        /// Creates a PDF chart file that represents the current spectrum
        /// </summary>
        /// <returns><see cref="PdfChart"/> instance that represents the current spectrum</returns>
        private PdfChart CreateChart()
        {
            // Returns null when no document exists; callers pass the result straight to DrawChart.
            if (_currentDocument == null) return null;

            var item = _currentSpectrumItem;
            var intensities = item.Intensities;
            var samplesCnt = intensities.Count;
            var wavenumbers = new List<int>(samplesCnt);
            var pointsChartS = new List<DataPoint>(); // data points are forsample item scaled
            var pointsChartC = new List<DataPoint>(); // correlation item scaled

            var correlation = item.Correlations[0 /*Always set it to the first correlation. The one with the highest match score.*/];

            // Number of points that both spectra share over the common range.
            var length = _currentLastWavenumber - _currentFirstWavenumber;
            //Check if the item and the correlation item are shared properly on a common spectral plot. 
            //Was an edge-case that created a crash earlier.
            if (item.Intensities.Count != item.Correlations[0].Intensities.Count || item.FirstWavenumber != item.Correlations[0].FirstWavenumber)
            {
                // startPos1 is the offset into the correlation array and startPos2 the offset into
                // the sample array; at most one of them is nonzero.
                var startPos1 = 0;
                var startPos2 = 0;
                if (correlation.FirstWavenumber < _currentFirstWavenumber)
                {
                    startPos1 = _currentFirstWavenumber - correlation.FirstWavenumber;
                }
                if (item.FirstWavenumber < _currentFirstWavenumber)
                {
                    startPos2 = _currentFirstWavenumber - item.FirstWavenumber;
                }
                for (int i = startPos1; i < length + startPos1; i++)
                {
                    pointsChartC.Add(new DataPoint(_currentFirstWavenumber + i / item.ResolutionFactor - startPos1,
                        correlation.Intensities[i]));
                }
                for (int i = startPos2; i < length + startPos2; i++)
                {
                    pointsChartS.Add(new DataPoint(_currentFirstWavenumber + i / item.ResolutionFactor - startPos2,
                        item.Intensities[i]));
                }
            }
            else
            {
                // Aligned case: the wavenumber is first + index, one point per sample.
                for (int i = 0; i < samplesCnt; i++)
                {
                    wavenumbers.Add(item.FirstWavenumber + i);
                }
                pointsChartC =
                        item.Correlations[0].Intensities.Select((t, i) => new DataPoint(wavenumbers[i], t))
                            .ToList();
                pointsChartS = intensities.Select((t, i) => new DataPoint(wavenumbers[i], t))
                            .ToList();
            }

            var maxInt = intensities.Max() > item.Correlations[0].Intensities.Max() ?
                intensities.Max() : item.Correlations[0].Intensities.Max();
            var minInt = intensities.Min() < item.Correlations[0].Intensities.Min() ?
                intensities.Min() : item.Correlations[0].Intensities.Min();
            // The Y axis starts at 0 unless some intensity is negative.
            var min = minInt < 0 ? minInt : 0;

            // Create a chart object
            var pdfDocument = PdfChart.CreateChart(_currentDocument, 7, 4, 300);
            // Create a chart PDF object
            var chartPdf = new PdfChart(_currentDocument, pdfDocument, 0);
            //Settings for the chart:
            pdfDocument.AntiAliasing = AntiAliasingStyles.All;
            pdfDocument.BackColor = Color.White;
            pdfDocument.Palette = ChartColorPalette.Excel;

            Font fontDefault = chartPdf.CreateFont("Arial", FontStyle.Regular, 0.1, FontSizeUnit.Inch);
            // Pixel sizes at 300 dpi: 37.5 px = 0.125 in, and 22.5 px below = 0.075 in.
            Font legend = new Font("Arial", 37.5f, FontStyle.Bold, GraphicsUnit.Pixel);

            var area = new ChartArea();
            area.BackColor = Color.White;

            area.AxisX.LabelStyle.Font = fontDefault;
            area.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.None;

            area.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.None;
            area.AxisY.LabelStyle.Font = fontDefault;

            area.AxisY.LabelStyle.Format = "#,##0"; //format wavenumbers without trailing decimals.

            area.AxisX.LabelStyle.Format = "####";

            area.AxisX.Title = "Wavenumbers";
            area.AxisX.TitleFont = new Font("Arial", 22.5F, FontStyle.Bold, GraphicsUnit.Pixel);

            area.AxisY.Title = "Arbitrary Intensity";
            area.AxisY.TitleFont = new Font("Arial", 22.5F, FontStyle.Bold, GraphicsUnit.Pixel);

            area.AxisX.Minimum = _currentFirstWavenumber;
            area.AxisX.Interval = 200;
            area.AxisY.Minimum = min;
            // 10% headroom above the highest peak of either spectrum.
            area.AxisY.Maximum = maxInt * 1.1;
            area.AxisX.MajorGrid.Enabled = false;
            area.AxisY.MajorGrid.Enabled = false; //removes inner grid.
            
            // Tries the ranges 1..1000, 2000, 4000, 8000 and 16000, and uses a fifth of the first
            // one that holds maxInt, e.g. maxInt 3000 falls in 1..4000 for an interval of 800.
            // Beyond 16000, or below 1, the chart picks its own interval.
            var num = 1000;
            //adjusts Y as closesly to the max Y value acquired in the plots as possible.
            for (var i = 0; i < 5; i++)
            {
                if (Enumerable.Range(1, num).Contains((int)maxInt))
                {
                    area.AxisY.Interval = Math.Round(num / 5.0);
                    break;
                }
                num *= 2;
            }

            //Create a legend object
            var legd = new Legend();
            legd.BackColor = Color.White;
            legd.Docking = Docking.Bottom;
            legd.Font = legend;

            // Create samlpe's data series. Use a spline series type.
            var ss = new Series(); // Sample data series        
            ss.ChartType = SeriesChartType.Spline; // Spline type
            ss.Color = Color.Blue;
            ss.BorderWidth = 2;
            ss.Name = "Sample Spectrum";

            foreach (var pt in pointsChartS)
            {
                ss.Points.Add(pt);
            }

            // Create best hit data series
            var bs = new Series(); // Best hit's data series        
            bs.ChartType = SeriesChartType.Spline; // Use a spline series type        
            bs.Name = "Library Spectrum"; // Best hit item series name
            bs.Color = Color.Red;
            bs.MarkerColor = Color.DarkRed;
            bs.BorderWidth = 1; // Best hit series BorderWitdth
            bs.BorderDashStyle = ChartDashStyle.Dash; // Spectrum scan is dashed   
            bs.LabelBorderDashStyle = ChartDashStyle.Dash;
            bs.MarkerStyle = MarkerStyle.Circle;
            bs.MarkerSize = 5;
            bs.MarkerStep = 2;

            foreach (var pt in pointsChartC)
            {
                bs.Points.Add(pt);
            }

            //Add objects onto the chart
            pdfDocument.Legends.Add(legd);

            pdfDocument.ChartAreas.Add(area);

            // Add both data series  into the main chart        
            pdfDocument.Series.Add(ss);
            // The sample series is always added; the library series is skipped for placeholders so
            // no flat zero line is shown.
            if (!_noCorrelation)
                pdfDocument.Series.Add(bs); // Best hit's data series  

            return chartPdf; //return the chart
        }

        #endregion chartrelated
        
        /// <summary>
        /// Draws the sample and match rows starting below RemainingPageRoom and moves it down by
        /// the height of each row; CreateTable2 relies on that position.
        /// </summary>
        private void CreateTable()
        {
            //If there is no item to create a report on, dont create the report!
            if (_currentSpectrumItem == null) return;

            //a little more space is needed to separate the chart from the footer due to its height
            RemainingPageRoom -= 0.25;

            var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Regular, true);

            //Create a new table, format it accordingly
            var pdfTable = new PdfTable(_currentPage, _currentContents, arialFont, 9);
            
            pdfTable.RowTopPosition = RemainingPageRoom;
            pdfTable.SetColumnWidth(new double[] { 1.5, 5.5 });
            pdfTable.BorderLineColor = Color.Black;
            pdfTable.BorderLineControl = BorderControl.Both;
            pdfTable.BorderLineWidth = 0.01; // 0.01 inch = about 0.25pt

            // Set default cell formatting
            pdfTable.DefaultCellStyle.Alignment = ContentAlignment.BottomLeft;
            pdfTable.DefaultCellStyle.BackgroundColor = Color.White;

            pdfTable.Cell[0].Value = "Sample ID";
            pdfTable.Cell[1].Value = _currentSpectrumItem.Name;
            pdfTable.DrawRow();
            // Later rows are assumed to have the same height as the first; a value that wraps onto
            // more lines makes RemainingPageRoom too high.
            var receiveRowHeight = pdfTable.RowHeight; //all subsequent rows are formatted the same as this one.
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Match Item";
            // Needs at least one correlation, which the report methods guarantee with a
            // placeholder.
            pdfTable.Cell[1].Value = _currentSpectrumItem.Correlations[0].Name;
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Library";
            pdfTable.Cell[1].Value = _currentSpectrumItem.Correlations[0].SourceLibrary;
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Match Score";
            pdfTable.Cell[1].Value = String.Format("{0:0.00}", _currentSpectrumItem.Correlations[0].MatchScore);
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Integration Time";
            pdfTable.Cell[1].Value = String.Format("{0:0.00}", _currentSpectrumItem.IntTime) + " [s]";
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Laser Power";
            pdfTable.Cell[1].Value = _currentSpectrumItem.LaserPwrLevel;
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Close();
        }

        /// <summary>
        /// Instrument and acquisition rows, placed 0.25 in below the first table.
        /// </summary>
        private void CreateTable2()
        {
            //If there is no item to create a report on, dont create the report!
            if (_currentSpectrumItem == null) return;

            //a little more space is needed to separate the chart from the footer due to its height
            RemainingPageRoom -= 0.25;

            var arialFont = new PdfFont(_currentDocument, "Arial", FontStyle.Regular, true);

            //Create a new table, format it accordingly
            var pdfTable = new PdfTable(_currentPage, _currentContents, arialFont, 9);
            pdfTable.RowTopPosition = RemainingPageRoom;
            pdfTable.SetColumnWidth(new double[] { 1.5, 5.5 });
            pdfTable.BorderLineColor = Color.Black;
            pdfTable.BorderLineControl = BorderControl.Both;
            pdfTable.BorderLineWidth = 0.01; // 0.01 inch = about 0.25pt

            // Set default cell formatting
            pdfTable.DefaultCellStyle.Alignment = ContentAlignment.BottomLeft;
            pdfTable.DefaultCellStyle.BackgroundColor = Color.White;

            pdfTable.Cell[0].Value = "Serial Number";
            pdfTable.Cell[1].Value = _currentSpectrumItem.SerialNum;
            pdfTable.DrawRow();
            var receiveRowHeight = pdfTable.RowHeight; //all subsequent rows are formatted the same as this one.
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Firmware Version";
            pdfTable.Cell[1].Value = _currentSpectrumItem.FirmwareVersion;
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Last Calibration";
            pdfTable.Cell[1].Value = _currentSpectrumItem.LastCalDateTime.ToString(CultureInfo.InvariantCulture);
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Spectral Range";
            // The range end shown is inclusive: the last exclusive wavenumber minus one.
            pdfTable.Cell[1].Value = _currentFirstWavenumber + " - " + (_currentLastWavenumber-1) + " [cm-1]";
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Time of Acquisition";
            pdfTable.Cell[1].Value = _currentSpectrumItem.AcquireDateTime.ToString(CultureInfo.InvariantCulture);
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "File Path";
            pdfTable.Cell[1].Value = _currentSpectrumItem.Path;
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Cell[0].Value = "Comments";
            pdfTable.Cell[1].Value = _currentSpectrumItem.Comment;
            pdfTable.DrawRow();
            RemainingPageRoom = RemainingPageRoom - receiveRowHeight;

            pdfTable.Close();
        }

        //Draws the current logo fitted into a 1.75 x 1.625 inch box at the top right of the page.
        private void CreateImage()
        {
            // Create a PDF Image mapped to the current logo
            var imgPdf = new PdfImage(_currentDocument, CurrentLogo, 300, 100);
            var rect = imgPdf.ImageSizePosition(1.75, 1.625, ContentAlignment.MiddleCenter); //fit the image within the 1.75 inch box. size it accordingly.
            // Right edge at x = 7.5 in (page 8.5 minus the 0.75 margin... rounded), placed at y =
            // DispHeight (9.75 in), which is the image's bottom edge.
            _currentContents.DrawImage(imgPdf, 7.5 - rect.Width, DispHeight, rect.Width, rect.Height);
        }


        #endregion //nonstatic methods
    }
}
