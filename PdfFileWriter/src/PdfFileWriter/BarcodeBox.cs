namespace PdfFileWriter
{
	/// <summary>
	/// Plain position and size holder returned by Barcode.GetBarcodeBox.
	/// </summary>
	public class BarcodeBox
	{

		#region "Lifecycle"
		/// <summary>
		/// Barcode Box Constructor Method for a Box Start Position = at 0
		/// </summary>
		/// <param name="TotalWidth">Total Width of the Box</param>
		/// <param name="TotalHeight">Total Height of the Box</param>
		public BarcodeBox(double TotalWidth, double TotalHeight)
		{
			// The origin is left at 0, 0.
			this.TotalWidth = TotalWidth;
			this.TotalHeight = TotalHeight;
		}

		/// <summary>
		/// Barcode Box Constructor Method
		/// </summary>
		/// <param name="OriginX">X Position of Upperleft Corner of the Barcode</param>
		/// <param name="OriginY">Y Position of Upperleft Corner of the Barcode</param>
		/// <param name="TotalWidth">Total Width of the Box</param>
		/// <param name="TotalHeight">Total Height of the Box</param>
		public BarcodeBox(double OriginX, double OriginY, double TotalWidth, double TotalHeight)
		{
			this.OriginX = OriginX;
			this.OriginY = OriginY;
			this.TotalWidth = TotalWidth;
			this.TotalHeight = TotalHeight;
		}
		#endregion

		#region "Public / Global Variables"

		/// <summary>The Lower Left of the Barcode</summary>
		public double OriginX;

		/// <summary>The Lower Left of the Barcode</summary>
		public double OriginY;

		/// <summary>The width of the box that surrounds the barcode.</summary>
		public double TotalWidth;

		/// <summary>The height of the box that surrounds the barcode.</summary>
		public double TotalHeight;
		#endregion
	}

}
