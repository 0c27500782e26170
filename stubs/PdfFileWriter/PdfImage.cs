// Stands in for PdfImage of the PdfFileWriter library: a bitmap placed in the document as a JPEG.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;

namespace PdfFileWriter
{
    /// <summary>
    /// Size of an image fitted into a box.
    /// </summary>
    public class ImageSizePos
    {
        /// <summary>Width in the document's unit.</summary>
        public double Width { get; set; }

        /// <summary>Height in the document's unit.</summary>
        public double Height { get; set; }
    }

    /// <summary>
    /// An image of the document.
    /// </summary>
    public class PdfImage
    {
        private readonly int _pixelWidth;
        private readonly int _pixelHeight;

        internal XImage Image { get; }

        /// <summary>
        /// Stores the bitmap as a JPEG of the given quality (0 to 100). The resolution is not used:
        /// the size the image is drawn at is given to DrawImage.
        /// </summary>
        public PdfImage(PdfDocument document, Bitmap image, double resolution, int quality)
        {
            _pixelWidth = image.Width;
            _pixelHeight = image.Height;
            var jpeg = new MemoryStream();
            var encoder = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            image.Save(jpeg, encoder, parameters);
            jpeg.Position = 0;
            Image = XImage.FromStream(jpeg);
        }

        /// <summary>
        /// The largest size of the image, at its own aspect ratio, that fits into the box.
        /// </summary>
        public ImageSizePos ImageSizePosition(double width, double height, ContentAlignment alignment)
        {
            var scale = System.Math.Min(width / _pixelWidth, height / _pixelHeight);
            return new ImageSizePos { Width = _pixelWidth * scale, Height = _pixelHeight * scale };
        }
    }
}
