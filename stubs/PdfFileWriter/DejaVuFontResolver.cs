// Gives PDFsharp its fonts. On Windows PDFsharp takes the installed Windows fonts; elsewhere (Mono on
// Linux) it finds none by itself, and every family is served from Debian's DejaVu Sans files
// (package fonts-dejavu-core).
using System;
using System.IO;
using PdfSharp.Fonts;

namespace PdfFileWriter
{
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu";

        internal static void Install()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            }
            else
            {
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var face = "DejaVuSans";
            if (isBold)
            {
                face += isItalic ? "-BoldOblique" : "-Bold";
            }
            else if (isItalic)
            {
                face += "-Oblique";
            }
            return new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
        }
    }
}
