using System;
using System.Drawing.Drawing2D;


namespace PdfFileWriter
{
	/// <summary>
	/// Barcode
	/// The type of barcode to print.
	/// </summary>
	public class Barcode
	{
		#region "Lifecycle"
		/// <summary>
		/// Constructor.
		/// </summary>
		protected Barcode()
		{
		}
		#endregion

		#region "Public / Global Variables"
        /// <summary>
        /// Filled by derived classes; the getter below returns a copy, so callers cannot change the
        /// stored code.
        /// </summary>
        internal int[] _CodeArray = null;

		/// <summary>
		/// The text to encode
		/// This is the content of the bar code.
		/// </summary>
        public int[] CodeArray
		{
			// Throws if no derived class has filled the array.
			get { return (int[]) _CodeArray.Clone(); }
		}

		/// <summary>
		/// The text to display.
		/// The actual text that this bar code represents.
		/// </summary>
		public string Text
		{
			get { return _Text; }
			protected set { _Text = value; }
		}
		private string _Text;

		/// <summary>
		/// Number of bar code positions
		/// This is the total number of bar code symbols
		/// required to represent the Text parameter.
		/// </summary>
		public int BarCount
		{
			get { return _BarCount; }
			protected set { _BarCount = value; }
		}
		private int _BarCount;

        /// <summary>
		/// Total width in units of the barcode.
        /// This is the total horizontal width of the
        /// barcode, in units of the barcode.  For example,
        /// a standard Code 128 bar code is made up of 11
        /// symbols and the stop code.  Therefore the Code 128
        /// barcode has a TotalWidth of 117 - which means that
        /// the total width is 117 units.
		/// </summary>
		public int TotalWidth
		{
			get { return _TotalWidth; }
            protected set { _TotalWidth = value; }
		}
		private int _TotalWidth;

		#endregion

		#region "Public / Global Methods"

		/// <summary>
		/// Bar width at Index.
		/// Indicates the width of the bar at
		/// the selected index.  For Code 128
		/// the widths are always 1, however
		/// for Code 3 of 9 they can vary from
		/// 1 to 3.
		/// </summary>
		/// <param name="Index">Bar Position</param>
		/// <returns>The width of the bar at Index position, in units</returns>
		public virtual int BarWidth(int Index)
		{
			// Derived barcode types must override this; the base type has no bar widths.
			throw new System.ApplicationException("Barcode.BarWidth: Not defined in derived class");
		}

		/// <summary>
		/// Get the area inside which the barcode will be drawn.
		/// ie. a box that surrounds both the barcode and its text (not including quiet zones)
		/// </summary>
		/// <param name="BarWidth">The width to draw the bar. This does not include quiet zones</param>
		/// <param name="BarcodeHeight">The height to draw the barcode. Includes text.</param>
		/// <param name="TextFont">The font to use for the text representation. null results in the height of the barcode not including the width of the text </param>
		/// <param name="FontSize">The font size to use</param>
		/// <returns>The box surrounding the barcode and its text</returns>
		public virtual BarcodeBox GetBarcodeBox(double BarWidth, double BarcodeHeight, PdfFont TextFont, double FontSize)
		{
			// Without a font, the box holds only the bars: BarWidth times TotalWidth units, e.g.
			// 0.01 * 117 = 1.17.
			if (TextFont == null) return new BarcodeBox(BarWidth * TotalWidth, BarcodeHeight);

			//Barcode isn'T wide enough for text to fit. Shift text right
			double CodeWidth = BarWidth * TotalWidth;
			double TextWidth = TextFont.TextWidth(FontSize, Text);
			double OriginX = 0;
			if (TextWidth > CodeWidth)
			{
				// When the text is wider, the bars are centered under it, e.g. text 2.0 and bars
				// 1.17 give an offset of 0.415.
				OriginX = 0.5 * (TextWidth - CodeWidth);
				CodeWidth = TextWidth;
			}

			//barcode height is equal to height of barcode + height of text
			double TextHeight = TextFont.LineSpacing(FontSize);
			// OriginY is set to the text height, so the bars start above the text line; the total
			// height adds the text height to BarcodeHeight.
			return new BarcodeBox(OriginX, TextHeight, CodeWidth, BarcodeHeight + TextHeight);
		}
		#endregion
	}

}
